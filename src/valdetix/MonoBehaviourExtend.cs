namespace valdetix {
   using UnityEngine;
   using System.Collections;
   using System.Collections.Generic;

   //------------------------------------
   /// <summary>
   /// Base of the project's behaviours: fork and child coroutines, and clone-name cleanup.
   /// Declares no Unity message methods, so subclasses keep their own Awake/Start/Update/OnDestroy.
   /// </summary>
   public class MonoBehaviourExtend : MonoBehaviour {
      // Fork host: forks and children run on one hidden runner that survives scene loads, listed per owner; they end when the owner is destroyed or calls StopAllCoroutines, but not when it is deactivated (VotePlayerUICtrl hides itself inside a fork the game start waits on).
      private class ForkRunner : MonoBehaviour {}
      private class Fork {
         public bool Stopped;
      }

      private static ForkRunner _runner;
      private List<Fork> _forks;

      /// <summary>
      /// Starts a fire-and-forget coroutine; it runs up to its first yield inside this call.
      /// </summary>
      protected Coroutine StartForkCoroutine(IEnumerator routine) {
         return StartOwnedCoroutine(routine);
      }

      /// <summary>
      /// For `yield return`: the caller resumes once the child, with its own children, has finished.
      /// </summary>
      protected Coroutine StartChildCoroutine(IEnumerator routine) {
         return StartOwnedCoroutine(routine);
      }

      /// <summary>
      /// Stops this behaviour's own coroutines and every fork and child it started.
      /// </summary>
      public new void StopAllCoroutines() {
         base.StopAllCoroutines();
         if (_forks == null) { return; }
         for (int i = 0; i < _forks.Count; i++) { _forks[i].Stopped = true; }
         _forks.Clear();
      }

      public static void RemoveCloneFromName(GameObject go) {
         valdetix.Utils.Tools.RemoveCloneFromName(go);
      }

      /// <summary>
      /// Instantiates the prefab at Resources/resourcePath, named like the prefab (no clone suffix).
      /// </summary>
      public static GameObject Instantiate(string resourcePath) {
         var go = (GameObject)Instantiate(Resources.Load(resourcePath));
         RemoveCloneFromName(go);
         return go;
      }

      //--
      private Coroutine StartOwnedCoroutine(IEnumerator routine) {
         if (_runner == null) {
            var go = new GameObject("ForkCoroutineRunner");
            DontDestroyOnLoad(go);
            _runner = go.AddComponent<ForkRunner>();
         }
         if (_forks == null) { _forks = new List<Fork>(); }
         var fork = new Fork();
         _forks.Add(fork);
         return _runner.StartCoroutine(RunOwned(fork, routine));
      }

      private IEnumerator RunOwned(Fork fork, IEnumerator routine) {
         while (!fork.Stopped && this != null && routine.MoveNext()) {
            yield return routine.Current;
         }
         _forks.Remove(fork);
      }
   }
}
