/*
 * Test component whose context-menu entries start and stop a five-second TimeoutDetector.
 */
using UnityEngine;
using EvdaFen.Diagnostics;

public class TimerTester : MonoBehaviour {

	System.Timers.Timer TimeoutTimer;
	TimeoutDetector Detector;

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
	
	void TimerElapsed(object sender, System.Timers.ElapsedEventArgs e)
	{
		Debug.Log("Elapsed");
	}
	
	[ContextMenu("StartTimer")]
	void StartTimer()
	{
		// At most one detector runs at a time. Its callback disposes it and clears the field, so
		// StartTimer can create a new one afterwards.
		if (Detector == null) {
			Detector = TimeoutDetector.Start("Something", 5000, false, (sender, e) => {
				Detector.Dispose();
				Detector = null;
			}, false);
		}
	}
	
	[ContextMenu("StopTimer")]
	void StopTimer()
	{
		if (Detector != null) {
			Detector.Dispose();
		}
	}
	
}
