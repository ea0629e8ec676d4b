/*
 * Creates one shared DesktopShortcutMessage on the first call and returns that same object to
 * every later caller. The lock makes the check and the creation one step, so two threads racing on
 * the first call still get one object.
 */
using Galrotro.Launcher.Base.Contracts;


namespace Galrotro.Launcher.Base.Contracts
{
    internal static class BaseDependencyInjector
    {
        private static readonly object desktopShortcutMessageLock = new object();
        private static DesktopShortcutMessage desktopShortcutMessage = null;
        
        internal static DesktopShortcutMessage GetDesktopShortcutMessage()
        {
            lock (desktopShortcutMessageLock)
            {
                if (null == desktopShortcutMessage)
                {
                    desktopShortcutMessage = new DesktopShortcutMessage();
                }
                return desktopShortcutMessage;
            }
        }

    }
}
