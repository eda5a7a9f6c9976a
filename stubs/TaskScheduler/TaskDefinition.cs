// Stand-in for the Windows Task Scheduler (NuGet package TaskScheduler, Microsoft.Win32.TaskScheduler): a task's
// definition. Its actions and triggers are written to the task file; its settings are accepted and not kept.
using System;
using System.Collections.ObjectModel;

namespace Microsoft.Win32.TaskScheduler
{
    public class TaskDefinition
    {
        public ActionCollection Actions { get; } = new ActionCollection();
        public TaskSettings Settings { get; } = new TaskSettings();
        public TriggerCollection Triggers { get; } = new TriggerCollection();
    }

    public class TaskSettings
    {
        public bool Enabled { get; set; }
        public TimeSpan ExecutionTimeLimit { get; set; }
        public bool AllowDemandStart { get; set; }
        public bool DisallowStartIfOnBatteries { get; set; }
        public bool StopIfGoingOnBatteries { get; set; }
        public bool RunOnlyIfIdle { get; set; }
        public TaskInstancesPolicy MultipleInstances { get; set; }
        public IdleSettings IdleSettings { get; } = new IdleSettings();
    }

    public class IdleSettings
    {
        public TimeSpan IdleDuration { get; set; }
        public bool RestartOnIdle { get; set; }
        public bool StopOnIdleEnd { get; set; }
        public TimeSpan WaitTimeout { get; set; }
    }

    public enum TaskInstancesPolicy
    {
        IgnoreNew
    }

    public class ActionCollection : Collection<ExecAction>
    {
    }

    /// <summary>Runs a program with arguments in a working folder; saved as one tab-separated line.</summary>
    public class ExecAction
    {
        internal const string Kind = "Exec";
        private readonly string path, arguments, workingDirectory;

        public ExecAction(string path, string arguments, string workingDirectory)
        {
            this.path = path;
            this.arguments = arguments;
            this.workingDirectory = workingDirectory;
        }

        public override string ToString()
        {
            return string.Join("\t", Kind, path, arguments, workingDirectory);
        }
    }

    public class TriggerCollection : Collection<Trigger>
    {
    }

    public abstract class Trigger
    {
    }

    public class IdleTrigger : Trigger
    {
        public override string ToString()
        {
            return "Idle";
        }
    }

    /// <summary>Starts the task when the event of that id from that source is written to that log.</summary>
    public class EventTrigger : Trigger
    {
        private readonly string log, source;
        private readonly int? eventId;

        public EventTrigger(string log, string source, int? eventId)
        {
            this.log = log;
            this.source = source;
            this.eventId = eventId;
        }

        public override string ToString()
        {
            return string.Join("\t", "Event", log, source, eventId);
        }
    }
}
