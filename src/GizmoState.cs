/*
 * Holds a debug status string that starts as "????" and that subclasses overwrite.
 */
using UnityEngine;

public class GizmoState {
	protected string _gizmoString;

	public GizmoState() {
		_gizmoString = "????";
	}

	public string GetGizmoString() {
		return _gizmoString;
	}
}
