/*
 * Builds the application's taskbar jump list on construction: one user task that runs Updater.exe
 * from the executable's folder with "-ju", followed by a separator.
 */
using System.IO;
using System.Windows.Forms;
using Microsoft.WindowsAPICodePack.Shell;
using Microsoft.WindowsAPICodePack.Taskbar;

public class JumplistPresenter
{
    public JumplistPresenter()
    {
        JumpList jumpList = JumpList.CreateJumpList();
        JumpListSeparator separator = new JumpListSeparator();
        string appDir = Path.GetDirectoryName(Application.ExecutablePath);
        JumpListLink checkUpdates = new JumpListLink(appDir + Path.DirectorySeparatorChar + "Updater.exe", "Check for updates");
        checkUpdates.Arguments = "-ju";
        // Index 0 selects the first icon resource embedded in Updater.exe.
        checkUpdates.IconReference = new IconReference(appDir + Path.DirectorySeparatorChar + "Updater.exe", 0);
        jumpList.ClearAllUserTasks();
        jumpList.AddUserTasks(checkUpdates, separator);
        // The tasks only appear in the taskbar once Refresh commits the list.
        jumpList.Refresh();
    }

}
