// Stand-in for the WinRT Windows.ApplicationModel.Background task registration: the registrations
// of this process, kept in memory (Windows keeps them per app package).
using System;
using System.Collections.Generic;

namespace Windows.ApplicationModel.Background
{
    public interface IBackgroundTrigger
    {
    }

    public interface IBackgroundTaskRegistration
    {
        string Name { get; }

        void Unregister(bool cancelTask);
    }

    public sealed class ConversationalAgentTrigger : IBackgroundTrigger
    {
    }

    public sealed class BackgroundTaskRegistration : IBackgroundTaskRegistration
    {
        private static readonly Dictionary<Guid, IBackgroundTaskRegistration> _tasks = new Dictionary<Guid, IBackgroundTaskRegistration>();

        private readonly Guid _taskId = Guid.NewGuid();

        internal BackgroundTaskRegistration(string name, string taskEntryPoint, IBackgroundTrigger trigger)
        {
            Name = name;
            TaskEntryPoint = taskEntryPoint;
            Trigger = trigger;
            lock (_tasks)
            {
                _tasks[_taskId] = this;
            }
        }

        public static IReadOnlyDictionary<Guid, IBackgroundTaskRegistration> AllTasks
        {
            get
            {
                lock (_tasks)
                {
                    return new Dictionary<Guid, IBackgroundTaskRegistration>(_tasks);
                }
            }
        }

        public string Name { get; }

        internal string TaskEntryPoint { get; }

        internal IBackgroundTrigger Trigger { get; }

        /// <summary>
        /// cancelTask is ignored here, and the registration only leaves the in-memory list, where
        /// Windows also cancels a running instance of the task when it is true.
        /// </summary>
        public void Unregister(bool cancelTask)
        {
            lock (_tasks)
            {
                _tasks.Remove(_taskId);
            }
        }
    }

    public sealed class BackgroundTaskBuilder
    {
        private IBackgroundTrigger _trigger;

        public string TaskEntryPoint { get; set; }

        public string Name { get; set; }

        public void SetTrigger(IBackgroundTrigger trigger)
        {
            _trigger = trigger;
        }

        public BackgroundTaskRegistration Register()
        {
            if (_trigger == null)
            {
                throw new InvalidOperationException("A background task needs a trigger.");
            }
            return new BackgroundTaskRegistration(Name, TaskEntryPoint, _trigger);
        }
    }
}
