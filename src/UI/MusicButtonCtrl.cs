/*
 * Switches music on or off, stores the choice as MUSIC_ENABLED (1 on, 0 off) in PlayerPrefs, and
 * shows whichever of the two buttons leads to the other state.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    public class MusicButtonCtrl : valdetix.MonoBehaviourExtend
    {
        [SerializeField]
        private Button _offBtn;
        [SerializeField]
        private Button _onBtn;
        
        public void DisableMusic()
        {
            valdetix.Sys.Singleton<MusicCtrl>.Instance.SetVolume(0f, false, 5.0f);
            PlayerPrefs.SetInt("MUSIC_ENABLED", 0);
            PlayerPrefs.Save();
            UpdateButtons();
        }

        public void EnableMusic()
        {
            PlayerPrefs.SetInt("MUSIC_ENABLED", 1);
            PlayerPrefs.Save();
            valdetix.Sys.Singleton<MusicCtrl>.Instance.SetVolume(Common.GameController.Get().MusicVolume, false, 5.0f);
            valdetix.Sys.Singleton<MusicCtrl>.Instance.Play();
            UpdateButtons();
        }

        void Start()
        {
            // On first run the key is created as 1, so music counts as enabled by default and
            // UpdateButtons always finds a value.
            if (!PlayerPrefs.HasKey("MUSIC_ENABLED"))
            {
                PlayerPrefs.SetInt("MUSIC_ENABLED", 1);
                PlayerPrefs.Save();
            }
            UpdateButtons();
        }

        void UpdateButtons()
        {
            var value = PlayerPrefs.GetInt("MUSIC_ENABLED");
            
            // While music is on, only the off button is shown and clickable, and the reverse when
            // it is off; any other stored value hides both.
            _offBtn.interactable = value == 1;
            _offBtn.gameObject.SetActive(value == 1);

            _onBtn.interactable = value == 0;
            _onBtn.gameObject.SetActive(value == 0);
        }
    }
}
