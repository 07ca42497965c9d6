/*
 * Counts down against the game time from the user data service. Call Start first, then poll
 * HasElapsed, and use SetActive to pause or resume.
 */
using UnityEngine;

public class CharacterTimer
{
    private float _targetTime;
    private float _remainingTime;
    private bool _paused;
    private UserDataService _userDataService;

    public CharacterTimer(UserDataService userDataService)
    {
        _userDataService = userDataService;
    }

    public void Start(float time)
    {
        _targetTime = _userDataService.GameTime + time;
    }

    public bool HasElapsed
    {
        get { return _userDataService.GameTime >= _targetTime; }
    }

    public void SetActive(bool active)
    {
        if (!active) Pause();
        else Resume();
    }

    private void Pause()
    {
        if (HasElapsed || _paused) return;

        _remainingTime = _targetTime - _userDataService.GameTime;
        // While paused, the maximum target keeps HasElapsed false.
        _targetTime = float.MaxValue;
        _paused = true;
    }

    private void Resume()
    {
        if (HasElapsed || !_paused) return;

        // For example, with a target of 15, pausing at 12 saves 3, and resuming at 20 sets the
        // target to 23.
        _targetTime = _userDataService.GameTime + _remainingTime;
        _paused = false;
    }
}
