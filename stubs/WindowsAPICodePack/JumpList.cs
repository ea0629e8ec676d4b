// Stand-in for Microsoft.WindowsAPICodePack.Taskbar (the Windows API Code Pack, not served):
// the Windows 7 taskbar jump list with its user tasks. There is no taskbar here, so Refresh
// writes the tasks it commits to standard output, one line each.
using System;
using System.Collections.Generic;
using Microsoft.WindowsAPICodePack.Shell;

namespace Microsoft.WindowsAPICodePack.Taskbar
{
    /// <summary>
    /// An entry of the jump list's task part.
    /// </summary>
    public abstract class JumpListTask
    {
        /// <summary>
        /// The line that Refresh writes for this task.
        /// </summary>
        internal abstract string Describe();
    }

    /// <summary>
    /// A line between tasks.
    /// </summary>
    public class JumpListSeparator : JumpListTask
    {
        internal override string Describe()
        {
            return "Jump list separator";
        }
    }

    /// <summary>
    /// A task that starts a program with arguments.
    /// </summary>
    public class JumpListLink : JumpListTask
    {
        /// <summary>
        /// A task with the title that starts the program at the path.
        /// </summary>
        public JumpListLink(string pathValue, string titleValue)
        {
            Path = pathValue;
            Title = titleValue;
        }

        /// <summary>
        /// The program the task starts.
        /// </summary>
        public string Path { get; set; }

        /// <summary>
        /// The text shown for the task.
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// The program's command line arguments.
        /// </summary>
        public string Arguments { get; set; }

        /// <summary>
        /// The icon shown beside the title.
        /// </summary>
        public IconReference IconReference { get; set; }

        internal override string Describe()
        {
            return "Jump list task: " + Title + " | " + Path + " | " + Arguments;
        }
    }

    /// <summary>
    /// The application's jump list; changes take effect on Refresh.
    /// </summary>
    public class JumpList
    {
        private readonly List<JumpListTask> userTasks = new List<JumpListTask>();

        private JumpList()
        {
        }

        /// <summary>
        /// The jump list of the running application.
        /// </summary>
        public static JumpList CreateJumpList()
        {
            return new JumpList();
        }

        /// <summary>
        /// Removes every user task.
        /// </summary>
        public void ClearAllUserTasks()
        {
            userTasks.Clear();
        }

        /// <summary>
        /// Appends the tasks in their order.
        /// </summary>
        public void AddUserTasks(params JumpListTask[] tasks)
        {
            userTasks.AddRange(tasks);
        }

        /// <summary>
        /// Commits the list: each task, one line on standard output.
        /// </summary>
        public void Refresh()
        {
            foreach (JumpListTask task in userTasks)
            {
                Console.Out.WriteLine(task.Describe());
            }
        }
    }
}
