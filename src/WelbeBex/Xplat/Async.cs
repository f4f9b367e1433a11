using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

namespace WelbeBex.Xplat
{
    /// <summary>
    /// Support class for running asynchronous tasks
    /// </summary>
    public static class Async
    {
        /// <summary>
        /// Executes the provided action in a background thread
        /// </summary>
        public static void DoInBackground(Action task)
        {
            // Uses the shared Default scheduler, so these tasks run on that scheduler's own
            // threads and not on the .NET thread pool.
            DoInBackground(AsyncTaskPriority.Default, task);
        }

        /// <summary>
        /// Executes the provided action in a background thread
        /// </summary>
        public static void DoInBackground(
            AsyncTaskPriority priority,
            Action task)
        {
            // Queue up a task
            Task.Factory.StartNew(
                () => task(),
                CancellationToken.None,
                TaskCreationOptions.None,
                PriorityScheduler.Shared(priority)
            );
        }

        /// <summary>
        /// Executes the provided action on the application's main thread
        /// </summary>
        public static void DoOnMain(Action task)
        {
            // Invoke blocks the caller until the action finishes on the UI thread. When there is
            // no WPF Application the action is silently skipped.
            Application.Current?.Dispatcher.Invoke(task);
        }

        /// <summary>
        /// Executes the given action in the provided delay duration on the Main thread 
        /// </summary>
        public static void DoAfter(TimeSpan delay, Action task)
        {
            // Throws if Application.Current is null. Use the dispatcher overload when running
            // outside a WPF application.
            DoAfter(delay, Application.Current.Dispatcher, task);
        }

        /// <summary>
        /// Executes the given action in the provided delay duration on the Main thread
        /// </summary>
        public static void DoAfter(double delay, Action task)
        {
            // The delay is given in seconds, for example 1.5 means 1500 ms.
            DoAfter(TimeSpan.FromSeconds(delay), task);
        }

        /// <summary>
        /// Executes the given action in the provided delay duration on the Main thread 
        /// </summary>
        public static void DoAfter(TimeSpan delay, Dispatcher dispatcher, Action task)
        {
            // The timer belongs to the given dispatcher, so Tick and the task both run on that
            // dispatcher's thread.
            var timer = new DispatcherTimer(DispatcherPriority.Normal, dispatcher);
            timer.Interval = delay;
            // The lambda holds a reference to the timer, and the running timer is kept alive by
            // the dispatcher until it is stopped. This is why no field is needed to hold it.
            timer.Tick += (s, e) =>
            {
                // The timer is stopped before the task runs, so the action fires only once, even
                // if the task throws or runs longer than the interval.
                timer.Stop();
                task();
            };
            timer.Start();
        }

        /// <summary>
        /// Executes the given action in the provided delay duration on the Main thread
        /// </summary>
        public static void DoAfter(double delay, Dispatcher queue, Action task)
        {
            DoAfter(TimeSpan.FromSeconds(delay), queue, task);
        }
    }

    /// <summary>
    /// Task scheduler that runs tasks with a specific thread priority
    /// </summary>
    public class PriorityScheduler : TaskScheduler
    {
        // Singletons for each task scheduler
        public static readonly PriorityScheduler High =
            new PriorityScheduler(AsyncTaskPriority.High);

        public static readonly PriorityScheduler System =
            new PriorityScheduler(AsyncTaskPriority.System);

        public static readonly PriorityScheduler Default =
            new PriorityScheduler(AsyncTaskPriority.Default);

        public static readonly PriorityScheduler Low =
            new PriorityScheduler(AsyncTaskPriority.Low);

        public static readonly PriorityScheduler Background =
            new PriorityScheduler(AsyncTaskPriority.Background);

        /// <summary>
        /// Retrieves the shared task scheduler for the given priority
        /// </summary>
        public static PriorityScheduler Shared(
            AsyncTaskPriority priority)
        {
            // Only these five values are mapped. Any other cast integer is rejected instead of
            // getting a scheduler.
            switch (priority)
            {
                case AsyncTaskPriority.High: return High;
                case AsyncTaskPriority.System: return System;
                case AsyncTaskPriority.Default: return Default;
                case AsyncTaskPriority.Low: return Low;
                case AsyncTaskPriority.Background: return Background;

                default: throw new ArgumentOutOfRangeException(nameof(priority));
            }
        }

        // Tasks currently queued
        private BlockingCollection<Task> tasks =
            new BlockingCollection<Task>();

        // Threads in this thread pool
        private Thread[] threads;

        // Priority used for task execution threads
        private ThreadPriority priority;

        // Maximum concurrency level
        private readonly int maximumConcurrencyLevel =
            Math.Max(1, Environment.ProcessorCount);

        /// <summary>
        /// The enum value is cast straight to ThreadPriority, so each AsyncTaskPriority value has
        /// to equal a valid ThreadPriority value.
        /// </summary>
        public PriorityScheduler(AsyncTaskPriority priority)
        {
            this.priority = (ThreadPriority)priority;
        }

        /// <summary>
        /// Number of tasks allowed to run simultaneously
        /// </summary>
        public override int MaximumConcurrencyLevel => maximumConcurrencyLevel;

        /// <summary>
        /// List all currently queued tasks
        /// </summary>
        protected override IEnumerable<Task> GetScheduledTasks() => tasks;

        /// <summary>
        /// Worker threads are created lazily on the first queued task, one per processor. Of two
        /// tasks queued at the same moment from different threads, only the one that swaps in the
        /// array creates them.
        /// </summary>
        protected override void QueueTask(Task task)
        {
            // Add the task to the list of tasks
            tasks.Add(task);

            // Create worker threads if needed
            if (threads == null && Interlocked.CompareExchange(ref threads, new Thread[maximumConcurrencyLevel], null) == null)
            {
                // With 8 processors this creates 8 threads, and they all drain the same
                // collection.
                for (int i = 0; i < threads.Length; i++)
                {
                    // Each thread blocks in GetConsumingEnumerable while the queue is empty. It
                    // ends only when the collection is marked complete, and nothing here ever does
                    // that.
                    threads[i] = new Thread(() =>
                    {
                        // Consume tasks until the collection is completed
                        foreach (var t in tasks.GetConsumingEnumerable())
                            TryExecuteTask(t);
                    });
                    threads[i].Name = $"PriorityScheduler: {i}";
                    threads[i].Priority = priority;
                    // Background threads do not keep the process alive at shutdown. Tasks still
                    // queued or running at that point are dropped.
                    threads[i].IsBackground = true;
                    threads[i].Start();
                }
            }
        }

        /// <summary>
        /// Inline execution is refused, so every task runs on a worker thread with this scheduler's
        /// priority and never on the thread that waits for it.
        /// </summary>
        protected override bool TryExecuteTaskInline(Task task, bool taskWasPreviouslyQueued) => false;
    }
}
