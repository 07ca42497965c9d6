using System;

namespace EvdaFen
{
    /// <summary>
    /// The game's clock. Time counts the seconds played in this session (the engine's time, which
    /// stands still while the application is paused). Calculate starts a stretch of play from the
    /// stored game time and the time the player was away since signing out: CurrentGameTime is the
    /// stored game time, plus the time away, plus the seconds played since. The server's time is
    /// kept as StartGameServerTime, with TimeSinceReturn the real seconds since it was set.
    /// </summary>
    public static class GameTime
    {
        private static DateTime _startGameServerTime = DateTime.MinValue;
        private static float _serverTimeSetAt;

        public static DateTime StartGameServerTime
        {
            get { return _startGameServerTime; }
            set
            {
                _startGameServerTime = value;
                _serverTimeSetAt = UnityEngine.Time.realtimeSinceStartup;
            }
        }

        public static bool IsStartGameServerTimeReady
        {
            get { return StartGameServerTime != DateTime.MinValue; }
        }

        public static float TimeSinceReturn
        {
            get { return UnityEngine.Time.realtimeSinceStartup - _serverTimeSetAt; }
        }

        /// <summary>
        /// Gives the server's time now (the server time at start plus the time since) to the
        /// callback; the name says who asks, for the warning when the server time is not known yet.
        /// </summary>
        public static void GetServerTime(string name, Action<DateTime> callback, bool warn = true)
        {
            if (warn && !IsStartGameServerTimeReady)
                UnityEngine.Debug.LogWarning(name + ": the server time is not known yet");
            callback(StartGameServerTime.AddSeconds(TimeSinceReturn));
        }

        public static float Time
        {
            get { return UnityEngine.Time.time; }
        }

        public static bool Calculated { get; private set; }
        public static float PreviousGameTime { get; private set; }
        public static float ElapsedOfflineGameTime { get; private set; }
        public static float StartTime { get; private set; }

        /// <summary>
        /// Seconds spent paused since the session began: every stretch away after the first
        /// Calculate of the session.
        /// </summary>
        public static float TotalPausedGameTimeWithinSession { get; private set; }

        public static float CurrentGameTime
        {
            get { return PreviousGameTime + ElapsedOfflineGameTime + (Time - StartTime); }
        }

        /// <summary>
        /// Starts a stretch of play at now: the time away is now less the sign-out time, none when
        /// the clock went back.
        /// </summary>
        public static void Calculate(float previousGameTime, DateTime signOutTime, DateTime now)
        {
            float away = Math.Max(0f, (float)(now - signOutTime).TotalSeconds);
            if (Calculated)
                TotalPausedGameTimeWithinSession += away;
            PreviousGameTime = previousGameTime;
            ElapsedOfflineGameTime = away;
            StartTime = Time;
            Calculated = true;
        }
    }
}
