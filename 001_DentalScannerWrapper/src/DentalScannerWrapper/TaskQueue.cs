using System;
using System.Collections.Concurrent;
using System.Threading;
using log4net;

namespace DentalScannerWrapper
{
    /// <summary>
    /// Runs the queued tasks one after another, in the order they were added, on one background
    /// thread. Stop ends the queue: tasks still waiting are dropped and later AddTask calls do
    /// nothing. Stop does not wait for the worker, so a task may call it itself.
    /// </summary>
    public class TaskQueue
    {
        private static readonly ILog _log = LogManager.GetLogger(typeof(TaskQueue));

        private readonly BlockingCollection<Action> _tasks = new BlockingCollection<Action>();
        private readonly object _lock = new object();
        private Thread _worker;
        private volatile bool _stopped;

        public void AddTask(Action task)
        {
            lock (_lock)
            {
                if (_stopped)
                {
                    return;
                }
                if (_worker == null)
                {
                    _worker = new Thread(Run);
                    _worker.IsBackground = true;
                    _worker.Name = "TaskQueue";
                    _worker.Start();
                }
                _tasks.Add(task);
            }
        }

        public void Stop()
        {
            lock (_lock)
            {
                if (_stopped)
                {
                    return;
                }
                _stopped = true;
                _tasks.CompleteAdding();
            }
        }

        private void Run()
        {
            foreach (Action task in _tasks.GetConsumingEnumerable())
            {
                if (_stopped)
                {
                    break;
                }
                try
                {
                    task();
                }
                catch (Exception e)
                {
                    _log.Error("Exception in queued task: " + e);
                }
            }
        }
    }
}
