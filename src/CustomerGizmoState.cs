/*
 * Writes the customer's current step into the inherited debug string, naming the furniture by its
 * UserFurnitureId.
 */
using SellaZo.Models.DB;

public class CustomerGizmoState : GizmoState {
	public CustomerGizmoState() {
	}

	public void VisitFurniture(UserFurniture userFurniture) {
		// A null furniture gives an empty id, so the text ends after "furniture".
		string id = userFurniture == null ? string.Empty : userFurniture.UserFurnitureId.ToString();
		_gizmoString = string.Format("Visiting furniture {0}", id);
	}

	public void QueueForFurniture(UserFurniture userFurniture) {
		string id = userFurniture == null ? string.Empty : userFurniture.UserFurnitureId.ToString();
		_gizmoString = string.Format("Queueing for furniture {0}", id);
	}

	public void DoFurnitureAction(UserFurniture userFurniture) {
		string id = userFurniture == null ? string.Empty : userFurniture.UserFurnitureId.ToString();
		_gizmoString = string.Format("Doing action on furniture {0}", id);
	}

	public void Despawn() {
		_gizmoString = "????";
	}

	public void Exit() {
		_gizmoString = "Exiting";
	}
}
