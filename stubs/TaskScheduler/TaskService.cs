// Stand-in of the Windows Task Scheduler and its managed wrapper (Microsoft.Win32.TaskScheduler),
// which need the Windows service: only the members the agent service (Zenbevel.Sharepoint.Agent) calls. A task keeps
// its action; running it starts the action's program with the action's arguments, at once and
// without waiting, under the caller's account. AddTask ignores the trigger, the user, the
// password and the logon type, and Run ignores its parameters.
using System;
using System.Diagnostics;

namespace Microsoft.Win32.TaskScheduler
{
    public enum TaskLogonType { ServiceAccount }

    public abstract class Trigger { }

    public class RegistrationTrigger : Trigger { }

    public abstract class Action { }

    public class ExecAction : Action
    {
        public string Path;
        public string Arguments;

        public ExecAction(string path, string arguments) {
            Path = path;
            Arguments = arguments;
        }
    }

    public class Task
    {
        public readonly ExecAction Action;

        internal Task(ExecAction action) {
            Action = action;
        }

        public void Run(params string[] parameters) {
            Process.Start(new ProcessStartInfo(Action.Path, Action.Arguments) { UseShellExecute = false }).Dispose();
        }
    }

    public class TaskService : IDisposable
    {
        public Task AddTask(string path, Trigger trigger, Action action, string userId, string password, TaskLogonType logonType) {
            return new Task((ExecAction)action);
        }

        public void Dispose() { }
    }
}
