/*
 * Declares delegate types and a poll service that is itself a PolljoyDelegate. It starts a
 * session, fetches a poll with or without targeting values, shows it, and raises events across a
 * poll's showing, dismissal, response and skip.
 */
using System.Collections.Generic;

namespace EvdaFen.Services.Polljoy
{
    public delegate void PJResponseStatusDelegate(PJResponseStatus status);
    public delegate void PJPollListDelegate(List<PJPoll> polls);
    public delegate void PJPollDelegate(PJPoll poll);
    public delegate void PJCustomBackgroundDelegate();

    public interface IPolljoyService
        : PolljoyDelegate
    {
        void StartSession(string appId, string deviceId = null);
        /// <summary>
        /// pDelegate defaults to null when omitted.
        /// </summary>
        void GetPoll(PolljoyDelegate pDelegate = null);
        /// <summary>
        /// Targeting overload that passes app version, level, session, time since install, user
        /// type and tags with the request.
        /// </summary>
        void GetPoll(string appVersion, int level, int session,
                     int timeSinceInstall, string userType, string tags,
                     PolljoyDelegate pDelegate = null);
        void ShowPoll();

        event PJResponseStatusDelegate PollNotAvailable;
        event PJPollListDelegate PollIsReady;
        event PJPollDelegate PollWillShow;
        event PJPollDelegate PollDidShow;
        event PJPollDelegate PollWillDismiss;
        event PJPollDelegate PollDidDismiss;
        event PJPollDelegate PollDidResponded;
        event PJPollDelegate PollDidSkipped;
        event PJCustomBackgroundDelegate PollShowCustomBackground;
    }
}
