namespace valdetix.Sys {
   using UnityEngine;

   //------------------------------------
   /// <summary>
   /// One instance per T: the live one found in the scene, else a new object with T that survives
   /// scene loads. It does not rely on its own Awake, which a subclass Awake would hide.
   /// </summary>
   public class Singleton<T> : MonoBehaviourExtend where T : MonoBehaviour {
      private static T _instance;

      public static T Instance {
         get {
            if (_instance == null) {
               _instance = FindObjectOfType<T>();
               if (_instance == null) {
                  var go = new GameObject(typeof(T).Name);
                  DontDestroyOnLoad(go);
                  _instance = go.AddComponent<T>();
               }
            }
            return _instance;
         }
      }
   }
}
