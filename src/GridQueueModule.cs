/*
 * Binds one AI to the shared BaseGridSystem singleton, passing itself as the occupant for square
 * requests, leaving and lock queries.
 */
using System;
using UnityEngine;
using RAIN.Core;

public class GridQueueModule {
    private AI _ai = null;

    public GridQueueModule(AI ai) {
        _ai = ai;
    }

    #region Public Functions

    /// <summary>
    /// onSquareAvailable is handed to the grid system along with this AI and priority; when it
    /// fires is up to that system.
    /// </summary>
    public void RequestSquare(Vector3 position, int priority, Action onSquareAvailable) {
        BaseGridSystem.Instance.RequestSquare(position, _ai, priority, onSquareAvailable);
    }

    public void LeaveSquare() {
        BaseGridSystem.Instance.LeaveSquare(_ai);
    }

    public bool IsSquareEmpty(Vector3 position) {
        return BaseGridSystem.Instance.IsSquareEmpty(position);
    }

    public bool IsOccupyingSquare() {
        return BaseGridSystem.Instance.IsOccupyingSquare(_ai);
    }

    /// <summary>
    /// The locker is passed in here, while ReleaseSquareForWaiting and HasLockedForWaiting use this
    /// module's own AI.
    /// </summary>
    public void LockSquareForWaiting(Vector3 position, AI locker) {
        BaseGridSystem.Instance.LockSquareForWaiting(position, locker);
    }

    public void ReleaseSquareForWaiting() {
        BaseGridSystem.Instance.ReleaseSquareForWaiting(_ai);
    }

    public bool IsLockedForWaiting(Vector3 position) {
        return BaseGridSystem.Instance.IsLockedForWaiting(position);
    }

    public bool HasLockedForWaiting() {
        return BaseGridSystem.Instance.HasLockedForWaiting(_ai);
    }

    public Vector3 GetRandomFreePosition() {
        return BaseGridSystem.Instance.GetRandomFreePosition();
    }

    #endregion Public Functions
}
