using UnityEngine;

namespace LanteRia
{
    /// <summary>
    /// Each closed type T has its own static instance slot.
    /// </summary>
    public class Singleton<T> : MonoBehaviour where T : MonoBehaviour {
        [Header("Singleton Settings")]
        [SerializeField]
        bool persistent;

        [HideInInspector]
        public static T instance;

        /// <summary>
        /// Only the registered instance clears the static on destroy, so a destroyed duplicate
        /// never nulls the live one.
        /// </summary>
        protected bool singletonInitialized;

        protected virtual void Awake() {
        
            // If no other monobehaviour mathching the instance of the type is found,
            // This is the instance.
            if (instance == null) {
                instance = this as T;

                // Sets this to not be destroyed when reloading scene
                if(persistent)
                    DontDestroyOnLoad(gameObject);

                singletonInitialized = true;

            } 
            // if instance is found that is different to this, 
            // destroy because there can only be one MonoBehaviour Instance.
            else if(instance != this)
            {
                // Destroys the whole GameObject, including any other components on it.
                Destroy(gameObject);
            }
        }

        protected virtual void OnDestroy()
        {
            if(singletonInitialized)
                instance = null;
        }
    }
}
