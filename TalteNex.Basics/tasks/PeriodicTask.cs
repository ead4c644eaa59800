/*
 * Runs a callback again and again with a fixed pause between runs until it is stopped.
 * PeriodicAction runs a synchronous Action on its own thread, and PeriodicTask runs an async
 * Func<Task> on the thread pool. Within one loop each run finishes before the pause begins. An
 * exception from a run is written to the console and the loop goes on. Start must come before
 * Stop, because Stop uses the token source that Start creates.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace TalteNex.Basics.tasks
{
    public class PeriodicAction
    {
        private readonly TimeSpan _interval;
        private readonly Action _task;
        private CancellationTokenSource _cancellationTokenSource;
        private Thread _executionThread;

        public PeriodicAction(TimeSpan interval, Action task)
        {
            _interval = interval;
            _task = task;
        }

        public void Start()
        {
            _cancellationTokenSource = new CancellationTokenSource();
            _executionThread = new Thread(() => ExecutePeriodicAction(_cancellationTokenSource.Token));
            _executionThread.Start();
        }

        /// <summary>
        /// Stop waits for the worker thread to exit. Thread.Sleep is not woken by cancellation, so
        /// this can block for a full interval plus the current run. Calling Stop from inside the
        /// action would make the thread join itself, and it would never return.
        /// </summary>
        public void Stop()
        {
            _cancellationTokenSource.Cancel();
            _executionThread.Join();
        }

        private void ExecutePeriodicAction(CancellationToken cancellationToken)
        {
            while (!cancellationToken.IsCancellationRequested)
            {
                try
                {
                    _task.Invoke();
                }
                catch (Exception ex)
                {
                    Console.WriteLine("An error occurred: " + ex.Message);
                }

                try
                {
                    Thread.Sleep(_interval);
                }
                catch (ThreadInterruptedException)
                {
                    // This exception is thrown if Thread.Interrupt() is called
                    return;
                }
            }
        }
    }
    
    public class PeriodicTask
    {
        private readonly TimeSpan _interval;
        private readonly Func<Task> _task;
        private CancellationTokenSource _cancellationTokenSource;

        public PeriodicTask(TimeSpan interval, Func<Task> task)
        {
            _interval = interval;
            _task = task;
        }

        /// <summary>
        /// The loop task is started and not awaited, so Start returns at once and the first run
        /// begins right away, not after one interval.
        /// </summary>
        public void Start()
        {
            _cancellationTokenSource = new CancellationTokenSource();
            Task.Run(() => ExecutePeriodicTask(_cancellationTokenSource.Token));
        }

        /// <summary>
        /// Stop only signals cancellation and returns, and a run already in progress completes.
        /// This is why LoginChallenge can call Stop from inside its own periodic callback.
        /// </summary>
        public void Stop()
        {
            _cancellationTokenSource.Cancel();
        }

        private async Task ExecutePeriodicTask(CancellationToken cancellationToken)
        {
            while (!cancellationToken.IsCancellationRequested)
            {
                try
                {
                    await _task.Invoke();
                }
                catch (Exception ex)
                {
                    Console.WriteLine("An error occurred: " + ex.Message);
                }

                try
                {
                    // Passing the token lets Stop cut the delay short, and the
                    // TaskCanceledException that follows ends the loop.
                    await Task.Delay(_interval, cancellationToken);
                }
                catch (TaskCanceledException)
                {
                    break;
                }
            }
        }
    }
}
