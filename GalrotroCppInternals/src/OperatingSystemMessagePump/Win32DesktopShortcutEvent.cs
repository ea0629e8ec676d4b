namespace Galrotro.CppInternals.OperatingSystemMessagePump
{
	/// <summary>
	/// Desktop shortcut event
	/// </summary>
	public class Win32DesktopShortcutEvent
	{}
}
