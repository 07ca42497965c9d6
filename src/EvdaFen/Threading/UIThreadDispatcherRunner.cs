/*
 * Drives the UIThreadDispatcher from Unity's frame loop. Awake records the main thread and creates
 * the dispatcher. Each Update copies the inspector settings and frame timing into the dispatcher
 * and then calls Run. Application pause stops dispatching, and destroying the runner resets the
 * dispatcher.
 */
using UnityEngine;
using System.Collections;
using System.Threading;

namespace EvdaFen.Threading
{
    public class UIThreadDispatcherRunner : MonoBehaviour
    {
        public int MainCount = 0;
        public int SuperCount = 0;
        public bool PauseUpdate = false;

        public bool UseDispatchThreshold = true;
        /// <summary>
        /// One twentieth of a second, 0.05 s.
        /// </summary>
        public float DispatchThreshold = (1f / 20f);
        public int YieldSliceCount = 5;

		private void Awake()
		{
			// Awake runs on Unity's main thread, so this records the thread that queued work must
			// run on.
			UIThreadDispatcher.MainThread = Thread.CurrentThread;
		    if (!UIThreadDispatcher.Instantiated)
		        UIThreadDispatcher.Instantiate();
		}

        public void OnApplicationPause(bool pause)
        {
            Debug.Log("UIThreadDispatcher On Pause:" + pause);
            PauseUpdate = pause;
        }

        void Update ()
		{
		    if (PauseUpdate)
		        return;

		    if (UIThreadDispatcher.Instance == null)
		        return;

            // Settings are pushed before Run, so inspector changes apply in the same frame.
            UIThreadDispatcher.Instance.UseDispatchThreshold = UseDispatchThreshold;
            UIThreadDispatcher.Instance.DispatchThreshold = DispatchThreshold;

			UIThreadDispatcher.Instance.CurrentFrame = Time.frameCount;
            UIThreadDispatcher.Instance.ElapsedSecondsSinceLastFrame = Time.deltaTime;

            UIThreadDispatcher.Instance.YieldSliceCount = YieldSliceCount;
			UIThreadDispatcher.Instance.Run();
		}

        [ContextMenu("Dump Active Task Stack")]
        private void DumpActiveTaskStack()
        {
            UIThreadDispatcher.Instance.DumpActiveTaskStack();
        }

        void OnDestroy()
        {
            UIThreadDispatcher.Reset();
        }
    }
}
