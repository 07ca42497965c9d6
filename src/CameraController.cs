/*
 * Pitches the camera while a two-finger drag is in progress and, when the drag ends or fails,
 * returns it to its initial pitch.
 */
using EvdaFen.Simulation;


public class CameraController : EvdaFen.Simulation.CameraController {
	public CameraController () {
	
	}

	void OnTwoFingerDragWithReset(DragGesture gesture) {
		if(!AllowPitching) {
			// Don't pitch the camera
			return;
		}
		
		switch (gesture.State) {
		case GestureRecognitionState.InProgress:
			IdealPitch -= gesture.DeltaMove.y.Centimeters() * PitchSensitivity;
			break;

		case GestureRecognitionState.Failed:
		case GestureRecognitionState.Ended:
			// The reset is skipped only when a contest service exists and reports a snapshot
			// boutique.
			if (!GameController.Instance || GameController.Instance.ContestService == null || GameController.Instance.ContestService.IsSnapshotBoutique == false) {
				IdealPitch = InitialPitch; // Smooth Reset pitch
			}
			break;
		}
	}
}
