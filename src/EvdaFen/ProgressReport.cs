/*
 * Turns per-task progress into one overall value. Each ProgressReportTask carries a Percentage
 * weight that is its share of the whole, and tasks are matched by their Process key. Report sets
 * Process and Progress, and each setter queues a PropertyChanged notification on the main thread
 * through UIThreadDispatcher. The string overload also records completion in a bitmask and raises
 * TaskCompleted, using completedTaskIndex to avoid signalling a task twice.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

using EvdaFen.Threading;

namespace EvdaFen
{
    /// <summary>
    /// Process is the key passed to Report, Percentage is the task's weight of the overall 0–1
    /// range, and Message becomes the displayed Process text.
    /// </summary>
    public class ProgressReportTask
    {
        public string Process;
        public float ProcessProgress = 0f;
        public float Percentage = 0f;
        public string Message;
    }

    public class ProgressReport : INotifyPropertyChanged 
    {
        private readonly IList<ProgressReportTask> Tasks;

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Called when [property changed].
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        private void RaisePropertyChanged(string propertyName)
        {
            // The handler is read when the queued action runs on the main thread, not when the
            // property is set.
            UIThreadDispatcher.Instance.EnqueueOnMainThread(
                () =>
                {
                    if (PropertyChanged != null)
                    {
                        PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
                    }
                });
        }

        private string _process;

        public string Process
        {
            get { return _process; }
            set
            {
                _process = value;
                RaisePropertyChanged("Process");
            }
        }

        private float _progress;

        public float Progress
        {
            get { return _progress; }
            set
            {
                _progress = value;
                RaisePropertyChanged("Progress");
            }
        }

        private int _TaskCompletedBits;

        public int TaskCompletedBits
        {
            get { return _TaskCompletedBits; }
            set
            {
                _TaskCompletedBits = value;
                RaisePropertyChanged("TaskCompletedBits");
            }
        }

        // event will be raised when an entire Task is complete.
        public event Action<ProgressReportTask> TaskCompleted;

        /// <summary>
        /// Initializes a new instance of the <see cref="ProgressReport"/> class.
        /// </summary>
        /// <param name="tasks">The tasks.</param>
        /// <exception cref="System.ArgumentNullException"></exception>
        public ProgressReport(IEnumerable<ProgressReportTask> tasks)
        {
            // Needs at least one task, since Tasks[0] is read immediately.
            Tasks = new List<ProgressReportTask>(tasks);
            Process = Tasks[0].Message;
            Progress = 0f;
        }

        /// <summary>
        /// Reports the specified process.
        /// </summary>
        /// <param name="overallProgress">The overall progress, the float value within 0.0 to 1.0 </param>
        public void Report(float overallProgress)
        {
            // Subtracts each task's weight until the remainder fits. For weights 0.3, 0.5 and 0.2
            // with overall 0.6, 0.6 exceeds 0.3, leaving 0.3, which is within 0.5, so the second
            // task is current. An overall value beyond the weight sum finds no task.
            float remainder = overallProgress;

            // locate the overall progress to the current process
            ProgressReportTask currentTask = null;
            foreach (var task in Tasks)
            {
                if (remainder <= task.Percentage)
                {
                    currentTask = task;
                    break;
                }
                else
                {
                    remainder -= task.Percentage;
                }
            }

            if (currentTask == null)
            {
                EvdaFenDebugTrace.TaggedWarning(this.GetType().Name + "Progress", "Can't find current task, report {0}", overallProgress);
                return;
            }


            float processProgress = overallProgress - remainder;
            Process = currentTask.Message;
            Progress = overallProgress;
        }

        public void Report(string process, float progress)
        {
            try
            {
                if (progress >= 1.0f)
                {
                    // Sets bit i for every task with this Process, so a match on the third task
                    // ORs in 1 << 2 = 4.
                    int completedTaskFlag = 0;
                    for (int i = 0; i < Tasks.Count; ++i)
                    {
                        var task = Tasks[i];
                        if (task.Process == process)
                        {
                            int flag = 1 << i;
                            TaskCompletedBits |= flag;
                        }
                    }

                    // Copies the event to a local so an unsubscribe between the null check and the
                    // call cannot null it.
                    var TaskOfCompleted = TaskCompleted;
                    var completedTask = Tasks.FirstOrDefault(x => x.Process == process);
                    if (completedTask != null)
                    {
						Process = completedTask.Message;
                        if (TaskOfCompleted != null)
                        {
                            TaskOfCompleted(completedTask);
                        }
                        // Max keeps completedTaskIndex from moving backwards when an earlier task
                        // reports completion again.
                        completedTaskIndex = Math.Max(completedTaskIndex, Tasks.IndexOf(completedTask) + 1);
                    }
                }

                var reportingTask = Tasks.FirstOrDefault(x => x.Process == process);
                if (reportingTask != null)
                    reportingTask.ProcessProgress = progress;
                
                // overall progress
                var preOperations = Tasks.TakeWhile(x => x.Process != process).ToList();
                
                // When a later task reports while earlier tasks were never signalled, only the
                // task at completedTaskIndex is raised, then the index jumps past all preceding
                // tasks.
                if (completedTaskIndex < preOperations.Count)
                {
                    Action<ProgressReportTask> taskOfCompleted = this.TaskCompleted;
                    if (taskOfCompleted != null)
                    {
                        taskOfCompleted(Tasks[completedTaskIndex]);
                    }
                    completedTaskIndex = preOperations.Count;
                }

                // Overall progress is the sum of preceding weights plus this task's fraction of
                // its own weight. With weights 0.3, 0.5 and 0.2, the second task at 0.4 gives 0.3
                // + 0.4 × 0.5 = 0.5.
                float percentage = 0f;
                foreach (var task in preOperations)
                {
                    percentage += task.Percentage;
                }

                // An unknown process makes First throw, and the catch discards it, so Process and
                // Progress keep their previous values.
                var currentTask = Tasks.First(x => x.Process == process);
                Process = currentTask.Message;
                Progress = percentage + progress * currentTask.Percentage;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Number of leading tasks already signalled through TaskCompleted.
        /// </summary>
        private int completedTaskIndex = 0;

    }
}
