/*
 * Starts the shared music at volume zero when this object starts.
 */
using UnityEngine;
using valdetix.Sys;

public class RunMusic : valdetix.MonoBehaviourExtend {

   void Start () {
        Singleton<MusicCtrl>.Instance.SetVolume(0, true, 0.0f);
        Singleton<MusicCtrl>.Instance.Play();
    }
}
