/*
 * Runs pathfinding requests one group at a time. Each EnqueueTask call wraps its tasks in a group
 * and starts it at once if nothing is running; otherwise it queues the group. A group starts one
 * SpotFinder search per task and reports once all of them have finished. The executor then builds
 * one result per task, calls the requester's callback and starts the next queued group. _running
 * and the _current* fields describe the group in progress: ExecuteTask sets them and the
 * completion handler reads them.
 */
using System.Collections.Generic;

public class PathfindingTaskExecutor<TTaskRequester, TPathOriginator> {

    /// <summary>
    /// Receives the requester given to EnqueueTask and one result per task, in the order the tasks
    /// were added.
    /// </summary>
    public delegate void OnCompleteDelegate(TTaskRequester taskRequester, IList<PathfindingResult<TPathOriginator>> pathfindingResults);

    /// <summary>
    /// Groups waiting while another runs, started first-in first-out.
    /// </summary>
    private Queue<QueuedTaskParams> _taskQueue;
    /// <summary>
    /// True from the start of a group until a completion finds the queue empty, and decides whether
    /// EnqueueTask starts or queues.
    /// </summary>
    private bool _running;
    private MPathfindingGroupTask<TPathOriginator> _currentTask;
    private TTaskRequester _currentTaskRequester;
    private OnCompleteDelegate _currentOnComplete;

    public PathfindingTaskExecutor() {
        _taskQueue = new Queue<QueuedTaskParams>();
    }

    /// <summary>
    /// Enumerates pathfindingTasks once. An empty sequence makes a group that completes as soon as
    /// it executes, so onComplete gets an empty list, inside this call if nothing was running.
    /// </summary>
    public void EnqueueTask(TTaskRequester taskRequester, IEnumerable<PathfindingTask<TPathOriginator>> pathfindingTasks, OnCompleteDelegate onComplete) {
        var singlePathfindingGroupTask = new MPathfindingGroupTask<TPathOriginator>();
        foreach (var pathfindingTask in pathfindingTasks) {
            singlePathfindingGroupTask.Add(new MPathfindingTask<TPathOriginator>(pathfindingTask));
        }

        if (!_running) {
            ExecuteTask(singlePathfindingGroupTask, taskRequester, onComplete);
        }
        else {
            _taskQueue.Enqueue(new QueuedTaskParams(singlePathfindingGroupTask, taskRequester, onComplete));
        }
    }

    /// <summary>
    /// Same flow as the sequence overload, for exactly one task.
    /// </summary>
    public void EnqueueTask(TTaskRequester taskRequester, PathfindingTask<TPathOriginator> pathfindingTask, OnCompleteDelegate onComplete) {
        var singlePathfindingGroupTask = new MPathfindingGroupTask<TPathOriginator>();
        singlePathfindingGroupTask.Add(new MPathfindingTask<TPathOriginator>(pathfindingTask));

        if (!_running) {
            ExecuteTask(singlePathfindingGroupTask, taskRequester, onComplete);
        }
        else {
            _taskQueue.Enqueue(new QueuedTaskParams(singlePathfindingGroupTask, taskRequester, onComplete));
        }
    }

    /// <summary>
    /// _running and the current fields are set before Execute because a group can complete inside
    /// Execute (an empty one does), and the handler must then find them set so it can clear
    /// _running.
    /// </summary>
    private void ExecuteTask(MPathfindingGroupTask<TPathOriginator> pathfindingGroupTask, TTaskRequester taskRequester, OnCompleteDelegate onComplete) {
        _running = true;
        _currentTask = pathfindingGroupTask;
        _currentTaskRequester = taskRequester;
        _currentOnComplete = onComplete;
        // Subscribed before Execute so a group that completes immediately still reaches the
        // handler.
        pathfindingGroupTask.OnComplete += OnPathfindingGroupTaskComplete;
        pathfindingGroupTask.Execute();
    }

    private void OnPathfindingGroupTaskComplete(MPathfindingGroupTask<TPathOriginator> mPathfindingGroupTask) {
        // Detaches so the finished group no longer holds a reference to this executor.
        mPathfindingGroupTask.OnComplete -= OnPathfindingGroupTaskComplete;

        var pathfindingResults = new List<PathfindingResult<TPathOriginator>>();

        foreach (var mPathfindingTask in mPathfindingGroupTask.MPathfindingTasks) {
            // Success only says whether any valid spot was found; which spot it was is not carried
            // into the result.
            var pathfindingResult = new PathfindingResult<TPathOriginator>(mPathfindingTask.PathOriginator, mPathfindingTask.SpotFinder.ValidSpots.Count > 0);
            pathfindingResults.Add(pathfindingResult);
        }

        // The callback runs before the next group starts, and _running is still true, so a task it
        // enqueues goes to the back of the queue.
        _currentOnComplete(_currentTaskRequester, pathfindingResults);

        // Chains straight into the next queued group, keeping _running true throughout.
        if (_taskQueue.Count > 0) {
            var queuedTaskParams = _taskQueue.Dequeue();
            ExecuteTask(queuedTaskParams.MPathfindingGroupTask, queuedTaskParams.TaskRequester, queuedTaskParams.OnComplete);
        }
        else {
            _running = false;
        }
    }

    /// <summary>
    /// Drops only waiting groups; the group already running continues and its callback still fires.
    /// </summary>
    public void ClearAllTasks() {
        _taskQueue.Clear();
    }

    private class QueuedTaskParams {

        public QueuedTaskParams(MPathfindingGroupTask<TPathOriginator> mPathfindingGroupTask, TTaskRequester task, OnCompleteDelegate onComplete) {
            MPathfindingGroupTask = mPathfindingGroupTask;
            TaskRequester = task;
            OnComplete = onComplete;
        }

        public MPathfindingGroupTask<TPathOriginator> MPathfindingGroupTask { get; private set; }

        public TTaskRequester TaskRequester { get; private set; }

        public OnCompleteDelegate OnComplete { get; private set; }
    }

    /// <summary>
    /// Reports once, after every contained search has completed. A group with no searches reports
    /// as soon as it is executed.
    /// </summary>
    private class MPathfindingGroupTask<MTPathOriginator> {

        public delegate void OnCompleteDelegate(MPathfindingGroupTask<MTPathOriginator> sender);

        /// <summary>
        /// Searches still outstanding; set in Execute and decremented on each completion.
        /// </summary>
        private int _taskCount;
        private event OnCompleteDelegate _onComplete;

        /// <summary>
        /// Set by Stop; after that, completions are still unsubscribed but no longer counted, so
        /// the group never raises _onComplete.
        /// </summary>
        private bool _stopped;

        public MPathfindingGroupTask() {
            MPathfindingTasks = new List<MPathfindingTask<MTPathOriginator>>();
        }

        public IList<MPathfindingTask<MTPathOriginator>> MPathfindingTasks { get; private set; }

        public void Add(MPathfindingTask<MTPathOriginator> mPathfindingTask) {
            MPathfindingTasks.Add(mPathfindingTask);
        }

        public void Execute() {
            // The count is taken here, so the list must be complete before Execute is called.
            _taskCount = MPathfindingTasks.Count;
            if (_taskCount == 0) {
                if (_onComplete != null) {
                    _onComplete(this);
                }
                return;
            }
            foreach (var task in MPathfindingTasks) {
                task.OnComplete += OnPathfindingTaskComplete;
                task.Execute();
            }
        }

        /// <summary>
        /// Example: three searches set _taskCount to 3, and the third completion brings it to 0 and
        /// raises _onComplete once.
        /// </summary>
        private void OnPathfindingTaskComplete(MPathfindingTask<MTPathOriginator> sender) {
            sender.OnComplete -= OnPathfindingTaskComplete;
            if (_stopped) {
                return;
            }

            --_taskCount;
            if (_taskCount == 0 && _onComplete != null) {
                _onComplete(this);
            }
        }

        public event OnCompleteDelegate OnComplete {
            add {
                _onComplete += value;
            }

            remove {
                _onComplete -= value;
            }
        }

        public void Stop() {
            _stopped = true;
        }

    }

    /// <summary>
    /// Wraps one PathfindingTask in a SpotFinder over its destination transforms and forwards the
    /// finder's completion as its own.
    /// </summary>
    private class MPathfindingTask<MTPathOriginator> {

        public delegate void OnCompleteDelegate(MPathfindingTask<MTPathOriginator> sender);

        private event OnCompleteDelegate _onComplete;

        public MPathfindingTask(PathfindingTask<MTPathOriginator> pathfindingTask) {
            PathOriginator = pathfindingTask.PathOriginator;
            // The selector gives the finder each destination's world position.
            SpotFinder = new SpotFinder<UnityEngine.Transform>(pathfindingTask.Origin, pathfindingTask.Destinations, spot => spot.position);
            // Subscribed at construction, before Execute starts the search.
            SpotFinder.OnComplete += PathfindingComplete;
        }

        public MTPathOriginator PathOriginator { get; private set; }

        public SpotFinder<UnityEngine.Transform> SpotFinder { get; private set; }

        public void Execute() {
            SpotFinder.StartSearch();
        }

        private void PathfindingComplete(SpotFinder<UnityEngine.Transform> spotFinder) {
            // Unsubscribed on the first completion, so this task reports at most once.
            spotFinder.OnComplete -= PathfindingComplete;
            if (_onComplete != null) {
                _onComplete(this);
            }
        }

        public event OnCompleteDelegate OnComplete {
            add {
                _onComplete += value;
            }

            remove {
                _onComplete -= value;
            }
        }

    }

}
