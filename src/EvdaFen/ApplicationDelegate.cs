using UnityEngine;

namespace EvdaFen
{
    /// <summary>
    /// The scene component that starts the application. The game's delegate derives from it and
    /// gives the details of the skin it runs.
    /// </summary>
    public abstract class ApplicationDelegate : MonoBehaviour
    {
        public abstract ApplicationDetails CurrentApplicationDetails { get; }

        protected virtual void Awake()
        {
        }

        protected virtual void Start()
        {
        }

        protected virtual void OnApplicationPause(bool isPaused)
        {
        }

        protected virtual void OnApplicationQuit()
        {
        }
    }
}
