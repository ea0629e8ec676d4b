using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Galrotro.Launcher.Base.Contracts
{
    // This interface is a workaround. In ideal situation the WndProc funktion can handle and proceed the sending
    // message, but it doesn't.

    // This interface is used for message handling only
    // The message (a 32bit integer, wparam or lparam) is received by WndProc and
    // forwarded to the listener definied via SendMessage(hWnd, msg, [wparam, lparam], [string msgstr])
    internal interface IDesktopShortcutMessage
    {
        /// <summary>
        /// Used to register message with identical string for sending and receiving. That message from both sides has to use the return value
        /// for broadcast case only.
        /// </summary>      
        int RegisterBroadcastSystemMessage(string msgstr);


        /// <summary>
        /// Broadcast a message to any application. The message has to be registered first by using RegisterWindowMessage(msgstr),
        /// but that message can't be used as filter reason then.
        /// </summary>        
        /// <param name="msg">
        /// the 32bit value to be interpreted by the receiver at any time
        /// </param>
        /// <returns>
        /// true -> message broadcasted
        /// </returns>
        bool BroadcastSystemMessage(int msg);
    }
}
