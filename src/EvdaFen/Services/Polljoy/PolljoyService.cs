/*
 * Wraps the static Polljoy SDK and also serves as its callback delegate, re-raising each SDK
 * callback as a C# event. To route callbacks here, pass this instance as pDelegate to GetPoll.
 * Each PJ method checks its event for null, so a callback with no subscriber does nothing.
 * PJPollIsReady shows the poll first when AutoShowPoll is set, and only then notifies subscribers.
 */
using System.Collections.Generic;

namespace EvdaFen.Services.Polljoy
{
    public class PolljoyService : IPolljoyService, PolljoyDelegate
    {
        public void StartSession(string appId, string deviceId = null)
        {
            global::Polljoy.startSession(appId, deviceId);
        }

        /// <summary>
        /// A null delegate selects the SDK's parameterless overload instead of passing null
        /// through.
        /// </summary>
        public void GetPoll(PolljoyDelegate pDelegate = null)
        {
            if (pDelegate == null)
            {
                global::Polljoy.getPoll();
            }
            else
            {
                global::Polljoy.getPoll(pDelegate);
            }
        }

        public void GetPoll(string appVersion, int level, int session,
                            int timeSinceInstall, string userType, string tags,
                            PolljoyDelegate pDelegate = null)
        {
            // Unlike the other overload, pDelegate is passed through to the SDK even when it is
            // null.
            global::Polljoy.getPoll(appVersion, level, session, timeSinceInstall, userType, tags, pDelegate);
        }

        public void ShowPoll()
        {
            global::Polljoy.showPoll();
        }

        /// <summary>
        /// Reads and writes the SDK's own setting directly, so a change made through the SDK shows
        /// up here.
        /// </summary>
        public bool AutoShowPoll
        {
            get
            {
                return global::Polljoy.AutoShowPoll;
            }
            set
            {
                global::Polljoy.AutoShowPoll = value;
            }
        }

        public void PJPollNotAvailable(PJResponseStatus status)
        {
            if (PollNotAvailable != null)
            {
                PollNotAvailable(status);
            }
        }

        public void PJPollIsReady(List<PJPoll> polls)
        {
            // ShowPoll is requested before PollIsReady handlers run, so they cannot stop the
            // automatic display.
            if (AutoShowPoll)
            {
                ShowPoll();
            }

            if (PollIsReady != null)
            {
                PollIsReady(polls);
            }
        }

        public void PJPollWillShow(PJPoll poll)
        {
            if (PollWillShow != null)
            {
                PollWillShow(poll);
            }
        }

        public void PJPollDidShow(PJPoll poll)
        {
            if (PollDidShow != null)
            {
                PollDidShow(poll);
            }
        }

        public void PJPollWillDismiss(PJPoll poll)
        {
            if (PollWillDismiss != null)
            {
                PollWillDismiss(poll);
            }
        }

        public void PJPollDidDismiss(PJPoll poll)
        {
            if (PollDidDismiss != null)
            {
                PollDidDismiss(poll);
            }
        }

        public void PJPollDidResponded(PJPoll poll)
        {
            if (PollDidResponded != null)
            {
                PollDidResponded(poll);
            }
        }

        public void PJPollDidSkipped(PJPoll poll)
        {
            if (PollDidSkipped != null)
            {
                PollDidSkipped(poll);
            }
        }

        /// <summary>
        /// The return value tells the SDK whether a custom background is handled. With a
        /// subscriber, it returns true whether or not show is set, but the handler runs only when
        /// show is true; with no subscriber, it returns false.
        /// </summary>
        public bool PJShowCustomBackground(bool show)
        {
            bool customBackgroundDefined = PollShowCustomBackground != null;

            if (customBackgroundDefined)
            {
                if (show)
                {
                    PollShowCustomBackground();
                }
            }

            return customBackgroundDefined;
        }

        /// <summary>
        /// Raised only from the matching PJ callback methods above.
        /// </summary>
        public event PJResponseStatusDelegate PollNotAvailable;
        public event PJPollListDelegate PollIsReady;
        public event PJPollDelegate PollWillShow;
        public event PJPollDelegate PollDidShow;
        public event PJPollDelegate PollWillDismiss;
        public event PJPollDelegate PollDidDismiss;
        public event PJPollDelegate PollDidResponded;
        public event PJPollDelegate PollDidSkipped;
        public event PJCustomBackgroundDelegate PollShowCustomBackground;
    }
}
