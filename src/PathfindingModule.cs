/*
 * Chooses a spot for an AI from candidate spots of any type. Construction calls Init, which starts
 * a SpotFinder search from the AI body's current position, and a behaviour then polls Execute
 * until it stops returning RUNNING. When the search is done, valid spots are filtered by
 * IsFinalValidSpot, one is chosen by GetFinalSpot and passed to OnSuccess, and the module marks
 * itself completed; failures call OnFailure instead.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using RAIN.Core;
using RAIN.Action;

public class PathfindingModule<T> {

    public delegate bool GetFinalValidSpotDelegate(T spot);
    public delegate T GetFinalSpotDelegate(IList<T> spots);

    private AI _ai = null;
    private RAINAction.ActionResult _actionResult;
    private bool _completed = false;

    /// <summary>
    /// Result when the search found spots but none passed IsFinalValidSpot. Any value other than
    /// FAILURE returns without completing, so the next Execute filters the same finder results
    /// again; RUNNING, for example, retries the predicate each tick.
    /// </summary>
    public RAINAction.ActionResult NoFinalValidSpotsActionResult = RAINAction.ActionResult.FAILURE;

    private SpotFinder<T> _finder = null;
    private IList<T> _potentialSpots = null;
    private SpotFinder<T>.GetPositionDelegate _getPosition = null;

    public Action OnFailure = null;
    public Action<T> OnSuccess = null;
    public GetFinalValidSpotDelegate IsFinalValidSpot = null;
    public GetFinalSpotDelegate GetFinalSpot = null;

    public PathfindingModule(AI ai, IList<T> potentialSpots, SpotFinder<T>.GetPositionDelegate getPosition) {
        _ai = ai;
        _actionResult = RAINAction.ActionResult.NONE;
        _potentialSpots = potentialSpots;
        _getPosition = getPosition;
        OnSuccess = _defaultOnSuccess;
        OnFailure = _defaultOnFailure;
        IsFinalValidSpot = _defaultGetFinalValidSpots;
        GetFinalSpot = _defaultGetFinalSpot;

        Init();
    }

    private void _defaultOnFailure() {

    }

    private void _defaultOnSuccess(T spot) {

    }

    private bool _defaultGetFinalValidSpots(T spot) {
        return true;
    }

    /// <summary>
    /// The default picks a random element of the filtered list.
    /// </summary>
    private T _defaultGetFinalSpot(IList<T> spots) {
        return spots.GetRandomElement<T>();
    }

    #region Public Functions

    /// <summary>
    /// Can be called again to restart the search; an empty candidate list skips the finder and sets
    /// FAILURE, which the next Execute reports through OnFailure.
    /// </summary>
    public void Init() {
        _actionResult = RAINAction.ActionResult.RUNNING;
        _completed = false;
        _finder = null;

        if (_potentialSpots.Count() == 0) {
            _actionResult = RAINAction.ActionResult.FAILURE;
            return;
        }

        _finder = new SpotFinder<T>(_ai.Body.transform.position, _potentialSpots, _getPosition);
        _finder.StartSearch();
    }

    public RAINAction.ActionResult Execute() {
        // Once completed, later calls return the stored result without invoking callbacks again.
        if (_completed) {
            return _actionResult;
        }
        if (_actionResult == RAINAction.ActionResult.FAILURE) {
            OnFailure();
            _completed = true;
            _finder = null;
            return RAINAction.ActionResult.FAILURE;
        }

        if (!_finder.IsDone) {
            return RAINAction.ActionResult.RUNNING;
        }

        if (_finder.ValidSpots.Count == 0) {
            OnFailure();
            _completed = true;
            _finder = null;
            return RAINAction.ActionResult.FAILURE;
        }

        List<T> finalSpots = new List<T>();
        foreach (T spot in _finder.ValidSpots) {
            // Null spots are dropped before the predicate sees them.
            if (spot != null && IsFinalValidSpot(spot)) {
                finalSpots.Add(spot);
            }
        }

        if (finalSpots.Count == 0) {
            if (NoFinalValidSpotsActionResult == RAINAction.ActionResult.FAILURE) {
                OnFailure();
                _completed = true;
                _finder = null;
                return RAINAction.ActionResult.FAILURE;
            }
            else {
                return NoFinalValidSpotsActionResult;
            }
        }

        T targetSpot = GetFinalSpot(finalSpots);
        OnSuccess(targetSpot);
        _completed = true;
        _finder = null;

        return RAINAction.ActionResult.SUCCESS;
    }

    #endregion Public Functions
}
