/*
 * Keeps a ring buffer of recent log lines ("bread crumbs") and forwards error reports to a
 * pluggable IEventLoggable. Awake registers the component as the static Instance. It feeds Unity's
 * threaded log callback through the logMessageReceived event to HandleLog, and hooks unhandled
 * AppDomain exceptions. Exception logs and unhandled exceptions are added to the buffer, then sent
 * as events carrying all crumbs, the message and the stack trace; MaxExceptionLogs caps how many
 * are sent. A System.Timers timer can be armed to record a timeout crumb and send a report when it
 * elapses. ListLock guards the buffer across these threads.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Diagnostics;
using System.Threading;
using System.Text;
using Debug = UnityEngine.Debug;

using EvdaFen.Threading;

namespace EvdaFen.Diagnostics
{
    /// <summary>
    /// A MonoBehaviour, so Unity calls Awake, Start and OnApplicationQuit; a later Awake on another
    /// instance replaces the static Instance.
    /// </summary>
    public class EvdaFenCrashReporter : MonoBehaviour
    {
        #region backing fields
        /// <summary>
        /// The delegate behind logMessageReceived, changed lock-free by its add and remove
        /// accessors.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Application.LogCallback logMessageReceivedHandler;
        #endregion

        #region constructors
        /// <summary>
        /// initializes a new instance of the <see cref="EvdaFen.Diagnostics.EvdaFenCrashReporter"/> class.
        /// </summary>
        public EvdaFenCrashReporter()
        { }
        #endregion

        /// <summary>
        /// The max exception logs.
        /// </summary>
        public int MaxExceptionLogs = 10;

        /// <summary>
        /// The max lines.
        /// </summary>
        public int MaxLines = 10;

        /// <summary>
        /// Whether logging to file is enabled.
        /// </summary>
        public bool LogToFile;

        /// <summary>
        /// The bread crumbs.
        /// </summary>
        public List<string> BreadCrumbs = new List<string>();

        /// <summary>
        /// Gets the current instance.
        /// </summary>
        /// <value>The instance.</value>
        public static EvdaFenCrashReporter Instance { get; private set; }

        /// <summary>
        /// Gets a value indicating whether this instance's static instance it exists.
        /// </summary>
        /// <value><c>true</c> if this instance has instance; otherwise, <c>false</c>.</value>
        public static bool HasInstance { get; private set; }
        /// <summary>
        /// Created in Awake as one-shot, then set up and started by EnableTimer. Its Elapsed
        /// handler runs on a thread-pool thread, not on Unity's main thread.
        /// </summary>
        private System.Timers.Timer aTimer;
        /// <summary>
        /// Guards BreadCrumbs and CrumbsCount, which are changed from Unity's log thread, the
        /// AppDomain exception handler and the timer thread.
        /// </summary>
        private object ListLock = new object();

        /// <summary>
        /// Occurs when log message received.
        /// </summary>
        public event Application.LogCallback logMessageReceived
        {
            add
            {
                // Compare-and-swap loop: combines the handler into a snapshot and retries if
                // another thread changed the field in between, so no concurrent subscription is
                // lost.
                Application.LogCallback logCallback = this.logMessageReceivedHandler;
                Application.LogCallback log;
                do
                {
                    log = logCallback;
                    logCallback = System.Threading.Interlocked.CompareExchange<Application.LogCallback>(ref this.logMessageReceivedHandler, (Application.LogCallback)System.Delegate.Combine(log, value), logCallback);
                }
                while (logCallback != log);
            }
            remove
            {
                Application.LogCallback logCallback = this.logMessageReceivedHandler;
                Application.LogCallback log;
                do
                {
                    log = logCallback;
                    // The same retry loop, removing the handler instead of adding it.
                    logCallback = System.Threading.Interlocked.CompareExchange<Application.LogCallback>(ref this.logMessageReceivedHandler, (Application.LogCallback)System.Delegate.Remove(log, value), logCallback);
                }
                while (logCallback != log);
            }
        }

        /// <summary>
        /// Receives Unity's threaded log callback and passes each message on to the subscribers of
        /// logMessageReceived, which include HandleLog.
        /// </summary>
        private void OnLogMessageReceived(string condition, string stackTrace, LogType type)
        {
            // Copies the field to a local, so a concurrent remove cannot null it between the check
            // and the call.
            Application.LogCallback logCallback = this.logMessageReceivedHandler;
            if (logCallback != null)
            {
                logCallback(condition, stackTrace, type);
            }
        }

        /// <summary>
        /// Gets or sets the statistic logger.
        /// </summary>
        /// <value>The event loggable.</value>
        [Obsolete("Use StatisticLogger instead", true)]
        public IEventLoggable EventLoggable
        {
            // Forwards to StatisticLogger; the error flag on Obsolete makes any use a compile
            // error.
            get { return StatisticLogger; }
            set { StatisticLogger = value; }
        }

        /// <summary>
        /// Gets or sets the statistic logger.
        /// </summary>
        /// <value>The statistic logger.</value>
        public IEventLoggable StatisticLogger { get; set; }

        /// <summary>
        /// Handles exceptions that no code caught in the AppDomain, on whichever thread threw them.
        /// </summary>
        private void CurrentDomain_UnhandledException(object sender, System.UnhandledExceptionEventArgs e)
        {
            System.Console.WriteLine("EvdaFenCrashReporter:UnhandledException");
            lock (ListLock)
            {
                System.Exception s = e.ExceptionObject as System.Exception;
                String logString = s.Message;

                // The crumb is added before sending, so the report's BreadCrumbs already include
                // this exception.
                AddToBuffer(logString + ":" + s.StackTrace);

                SendUnhandledStatisticsLog(s.Message, s.StackTrace);
            }
        }

        /// <summary>
        /// Records only LogType.Exception entries; Log, Warning, Error and Assert messages are
        /// ignored here.
        /// </summary>
        private void HandleLog(string logString, string stackTrace, LogType logType)
        {
            if (logType == LogType.Exception)
            {
                System.Console.WriteLine("Attempting to send error log");

                lock (ListLock)
                {
                    AddToBuffer(logString + ":" + "\nStack Trace:\n" + stackTrace);

                    // site keeps the first stack-trace line, the innermost frame, and
                    // stackTraceLineCount keeps the line count. A trailing newline counts as one
                    // more, empty, line.
                    string[] stackTraceLines = stackTrace.Split('\n');

                    site = stackTraceLines[0];
                    stackTraceLineCount = stackTraceLines.Length;

                    // Sending inside the lock stops the buffer from changing while the report is
                    // built.
                    SendStatisticsLog(logString, stackTrace);
                }
            }
        }

        /// <summary>
        /// The crumbs count.
        /// </summary>
        [NonSerialized]
        public int CrumbsCount;

        /// <summary>
        /// Logs the bread crumbs.
        /// </summary>
        /// <param name="logString">Log string.</param>
        public void LogBreadCrumbs(string logString)
        {
            // Public entry for custom crumbs; it takes ListLock because AddToBuffer does not lock.
            lock (ListLock)
            {
                AddToBuffer(logString);
            }
        }

        /// <summary>
        /// Ring buffer of MaxLines slots: the first MaxLines crumbs are appended, and later ones
        /// overwrite slot CrumbsCount % MaxLines. With MaxLines 10, crumb 23 replaces slot 3. Each
        /// entry starts with its running number and "::", so the order can be rebuilt once the list
        /// wraps. MaxLines must be positive because it is the modulus, and the caller must hold
        /// ListLock.
        /// </summary>
        private void AddToBuffer(string logString)
        {
            if (CrumbsCount >= MaxLines)
            {
                int offset = CrumbsCount % MaxLines;
                BreadCrumbs[offset] = CrumbsCount + "::" + logString;
            }
            else
            {
                BreadCrumbs.Add(CrumbsCount + "::" + logString);
            }
            CrumbsCount++;
        }

        /// <summary>
        /// Gets a bread crumbs string.
        /// </summary>
        /// <returns>The bread crumbs string.</returns>
        public string GetBreadCrumbsString()
        {
            // Joins the crumbs in slot order, which after a wrap is not time order; the
            // running-number prefixes show the true order.
            StringBuilder sb = new StringBuilder();

            for (int i = 0; i < BreadCrumbs.Count; i++)
            {
                sb.Append(BreadCrumbs[i]);
                sb.Append("\n");
            }

            return sb.ToString();
        }

        /// <summary>
        /// Serialises SendEvent calls; it is separate from ListLock, so sending an event does not
        /// block crumb logging.
        /// </summary>
        private object sendlock = new object();
        /// <summary>
        /// The time event counters.
        /// </summary>
        [NonSerialized]
        public int TimedEventCounters;

        /// <summary>
        /// The timer interval.
        /// </summary>
        [NonSerialized]
        public int TimerInterval;

        /// <summary>
        /// The current exception count.
        /// </summary>
        [NonSerialized]
        public int CurrentExceptionCount;

        /// <summary>
        /// Passes a named event to StatisticLogger when one is set and sends nothing otherwise;
        /// eventParms is enumerated, so it must not be null.
        /// </summary>
        private void SendEvent(string eventName, Dictionary<string, object> eventParms)
        {
            lock (sendlock)
            {
                IEventLoggable eventHandler = StatisticLogger;
                if (eventHandler != null)
                {
                    Dictionary<string, object> copy = new Dictionary<string, object>();
                    int I = 0;
                    foreach (KeyValuePair<string, object> pair in eventParms)
                    {
                        copy.Add(pair.Key, pair.Value);
                        I++;
                    }

                    System.Console.WriteLine("Send Event:" + eventName);

                    eventHandler.LogEvent(eventName, eventParms);
                }
            }
        }

        /// <summary>
        /// Builds an ErrorLog event from all current crumbs plus the message and stack trace. Once
        /// CurrentExceptionCount reaches MaxExceptionLogs (10 by default), further reports are
        /// dropped. The count is raised even when no StatisticLogger is set.
        /// </summary>
        private void SendStatisticsLog(string message = "", string StackTrace = "")
        {
            System.Console.WriteLine("Send statistics log");

            if (CurrentExceptionCount >= MaxExceptionLogs)
                return;

            Dictionary<string, object> eventParms = new Dictionary<string, object>();

            StringBuilder sb = new StringBuilder();

            for (int i = 0; i < BreadCrumbs.Count; i++)
            {
                sb.Append(BreadCrumbs[i]);
                sb.Append("\n");
            }

            eventParms.Add("BreadCrumbs", sb.ToString());
            eventParms.Add("ErrorMessage", message);
            eventParms.Add("StackTrace", StackTrace);

            IEventLoggable eventHandler = StatisticLogger;
            if (eventHandler != null)
            {
                System.Console.WriteLine("Attempting to send error log");
                eventHandler.LogEvent("ErrorLog", eventParms);
            }
            else
            {
                System.Console.WriteLine("Unable to send error logs");
            }

            CurrentExceptionCount++;
        }

        /// <summary>
        /// Same as SendStatisticsLog except for the event name and console text; both share the
        /// CurrentExceptionCount quota.
        /// </summary>
        private void SendUnhandledStatisticsLog(string message = "", string StackTrace = "")
        {
            System.Console.WriteLine("Send unhandled statistics log");

            if (CurrentExceptionCount >= MaxExceptionLogs)
                return;

            Dictionary<string, object> eventParms = new Dictionary<string, object>();

            StringBuilder sb = new StringBuilder();

            for (int i = 0; i < BreadCrumbs.Count; i++)
            {
                sb.Append(BreadCrumbs[i]);
                sb.Append("\n");
            }

            eventParms.Add("BreadCrumbs", sb.ToString());
            eventParms.Add("ErrorMessage", message);
            eventParms.Add("StackTrace", StackTrace);

            IEventLoggable eventHandler = StatisticLogger;
            if (eventHandler != null)
            {
                System.Console.WriteLine("Attempting to send Unhandled error log");
                eventHandler.LogEvent("UndandledErrorLog", eventParms);
            }
            else
            {
                System.Console.WriteLine("Unable to send unhandled error logs");
            }

            CurrentExceptionCount++;
        }

        /// <summary>
        /// Registers the static instance and hooks every log source: Unity logs from any thread go
        /// through OnLogMessageReceived to HandleLog, and AppDomain exceptions go to
        /// CurrentDomain_UnhandledException.
        /// </summary>
        private void Awake()
        {
            EvdaFenCrashReporter.Instance = this;
            EvdaFenCrashReporter.HasInstance = true;

            aTimer = new System.Timers.Timer();
            aTimer.Elapsed += new System.Timers.ElapsedEventHandler(OnTimedEvent);
            // Starts as a one-shot timer; EnableTimer can switch it to repeating.
            aTimer.AutoReset = false;

            this.logMessageReceived += new Application.LogCallback(this.HandleLog);
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);
            Application.logMessageReceivedThreaded += new Application.LogCallback(OnLogMessageReceived);
        }

        /// <summary>
        /// Detaches the AppDomain handler and clears the static instance, so the static helpers
        /// below do nothing from then on.
        /// </summary>
        private void OnApplicationQuit()
        {
            AppDomain.CurrentDomain.UnhandledException -= new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);
            EvdaFenCrashReporter.Instance = null;
            EvdaFenCrashReporter.HasInstance = false;
        }

        /// <summary>
        /// Only warns; reports are still counted against the quota but not delivered while
        /// StatisticLogger is null.
        /// </summary>
        private void Start()
        {
            if (StatisticLogger == null)
            {
                Debug.LogWarning("Set EvdaFenCrashReporter.StatisticLogger to send crash report");
            }
        }

        private void Update()
        {
        }

        /// <summary>
        /// The timer message.
        /// </summary>
        [NonSerialized]
        public string TimerMessage = string.Empty;

        /// <summary>
        /// The site.
        /// </summary>
        [NonSerialized]
        public string site = string.Empty;

        /// <summary>
        /// The timercurrent line.
        /// </summary>
        [NonSerialized]
        public int TimercurrentLine;

        /// <summary>
        /// The timercurrent file.
        /// </summary>
        [NonSerialized]
        public string TimercurrentFile = string.Empty;

        /// <summary>
        /// The stack trace line count.
        /// </summary>
        [NonSerialized]
        public int stackTraceLineCount;

        /// <summary>
        /// Runs on a timer thread when the countdown ends. It records a timeout crumb with
        /// TimerMessage, TimercurrentFile and TimercurrentLine, then sends an ErrorLog with an
        /// empty message and stack trace.
        /// </summary>
        private void OnTimedEvent(object source, System.Timers.ElapsedEventArgs e)
        {
            TimedEventCounters++;

            lock (ListLock)
            {
                // LogBreadCrumbs takes ListLock again; C# locks are re-entrant on the same thread,
                // so this does not deadlock.
                this.LogBreadCrumbs("Timeout(" + TimerMessage + ") at:" + TimercurrentFile + ":" + TimercurrentLine + "\n");
                this.SendStatisticsLog();
            }
        }

        [ContextMenu("Enable Timer")]
        private void EnableFakeTimer()
        {
            // Editor context-menu hook that arms a one-shot two-second timer with an empty
            // message.
            EnableTimer(2000);
        }

        /// <summary>
        /// Enables the timer.
        /// </summary>
        /// <param name="milliseconds">Milliseconds.</param>
        /// <param name="timerMessage">Timer message.</param>
        /// <param name="Repeat">If set to <c>true</c> repeat.</param>
        public void EnableTimer(int milliseconds, string timerMessage = "", bool Repeat = false)
        {
            // Stopping first lets the new interval and AutoReset apply to a fresh countdown.
            // TimerInterval remembers the interval for the parameterless ResetTimer.
            this.TimerMessage = timerMessage;
            TimerInterval = milliseconds;
            aTimer.Stop();
            aTimer.Interval = milliseconds;
            aTimer.AutoReset = Repeat;
            aTimer.Start();
        }

        [ContextMenu("Disable Timer")]
        /// <summary>
        /// Disables the timer.
        /// </summary>
        public void DisableTimer()
        {
            aTimer.Stop();
        }

        [ContextMenu("Reset Timer")]
        /// <summary>
        /// Resets the timer.
        /// </summary>
        /// <param name="timerMessage">Timer message.</param>
        public void ResetTimer(string timerMessage = "")
        {
            this.TimerMessage = timerMessage;
            // Sets the interval back to the one last given to EnableTimer and replaces
            // TimerMessage.
            aTimer.Interval = TimerInterval;
        }

        /// <summary>
        /// Resets the timer.
        /// </summary>
        /// <param name="milliseconds">Milliseconds.</param>
        /// <param name="timerMessage">Timer message.</param>
        public void ResetTimer(int milliseconds, string timerMessage = "")
        {
            this.TimerMessage = timerMessage;
            // Like the overload above, but with a new interval; TimerInterval keeps the old value
            // for later parameterless resets.
            aTimer.Interval = milliseconds;
        }

        /// <summary>
        /// Sends an ErrorLog with an empty message and stack trace; it counts toward
        /// MaxExceptionLogs like a real report.
        /// </summary>
        [ContextMenu("TriggerSend")]
        private void TriggerSend()
        {
            Debug.Log("Sending stats");
            SendStatisticsLog();
        }

        [ContextMenu("TriggerSend (Exception)")]
        private void TriggerSendException()
        {
            // Throws on Unity's main thread to test the path through HandleLog.
            throw new Exception("Log Send Trigger");
        }

        private void TestWorker()
        {
            throw new Exception("Thread Exception");
        }

        [ContextMenu("Trigger Threaded Exception")]
        private void TriggerThreadedException()
        {
            // Throws on a plain thread to test reporting of an exception raised off the main
            // thread.
            Thread t = new Thread(TestWorker);
            t.Start();
        }

        [ContextMenu("Trigger Threaded Exception amib")]
        private void TriggerExceptionAmib()
        {
            // Throws inside work started through ThreadService at the lowest priority.
            ThreadService.StartThread("Something", new Action(() => { throw new Exception("AMIB threading"); }),
            WorkItemPriority.Lowest);
        }

        [ContextMenu("Test unity3d exception parsing")]
        private void TestUnityExceptionParsing()
        {
            string a = null;
            // Reading Length on a null string raises a NullReferenceException whose log entry goes
            // through HandleLog.
            int b = a.Length;
        }

        [ContextMenu("TestLogging")]
        private void TestLogging()
        {
            // Emits three log types; only the LogException entry has LogType.Exception, so only it
            // is recorded and sent.
            Debug.Log("Log");
            Debug.LogError("LogError");
            Debug.LogException(new System.Exception("Exception log"));
        }

        /// <summary>
        /// uses the static instance to send a message
        /// </summary>
        /// <param name="message">Message.</param>
        public static void StaticLogBreadCrumbs(string message)
        {
            // The static helpers do nothing while no instance is live, such as before Awake or
            // after OnApplicationQuit.
            if (EvdaFenCrashReporter.HasInstance == true)
            {
                EvdaFenCrashReporter.Instance.LogBreadCrumbs(message);
            }
        }

        /// <summary>
        /// uses the static instance to send a message
        /// </summary>
        /// <param name="message">Message.</param>
        public static void StaticLogSendEvent(string message)
        {
            if (EvdaFenCrashReporter.HasInstance == true)
            {
                // Sends an ErrorLog with the given message and an empty stack trace, under the
                // same quota.
                EvdaFenCrashReporter.Instance.SendStatisticsLog(message);
            }
        }

        /// <summary>
        /// Statics the send event.
        /// </summary>
        /// <param name="eventName">Event name.</param>
        /// <param name="eventParms">Event parms.</param>
        public static void StaticSendEvent(string eventName, Dictionary<string, object> eventParms)
        {
            if (EvdaFenCrashReporter.HasInstance == true)
            {
                // Goes through SendEvent, which does not count toward MaxExceptionLogs.
                EvdaFenCrashReporter.Instance.SendEvent(eventName, eventParms);
            }
        }
    }
}
