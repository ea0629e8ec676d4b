using System;
using System.Runtime.InteropServices;
using Common;

using Galrotro.Launcher.Base.Contracts;

namespace Galrotro.Launcher.Base
{
    /// <summary>
    /// Registers and broadcasts system window messages.
    /// </summary>
    internal class DesktopShortcutMessage : IDesktopShortcutMessage
    {
        #region API Declarations
        
        /// <summary>
        /// The same string yields the same message ID in every process of the session, so sender
        /// and listener agree on the ID through the string alone. Returns 0 on failure.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern int RegisterWindowMessage(string lpString);

        /// <summary>
        /// No strings are passed, so the CharSet setting does not affect this call.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "BroadcastSystemMessageA", CallingConvention=System.Runtime.InteropServices.CallingConvention.StdCall, CharSet=System.Runtime.InteropServices.CharSet.Unicode, ExactSpelling=true, SetLastError=true)]
        private static extern int BroadcastSystemMessage(int dwFlags, ref int pdwRecipients, int uiMessage, int wParam, int lParam);


        #endregion API Declarations



        //--------------For Singleton------------
        #region SINGLETON
        public DesktopShortcutMessage() { }

        /// <summary>
        /// Separate from the injector's lock and instance, and the constructor is public, so more
        /// than one object can exist.
        /// </summary>
        private static readonly object singletonLock = new object();
        private static DesktopShortcutMessage instance = null;

        #endregion SINGLETON


        //##################
        //---Constructor----
        //##################

        internal static DesktopShortcutMessage GetInstance()
        {
            //
            // Return instance of DesktopShortcutMessage, while making sure, that
            // there is one instance only.
            //

            lock (singletonLock)
            {
                if (instance == null)
                {
                    instance = new DesktopShortcutMessage();
                }
                return instance;
            }
        }


        //--------------------
        //------Methods-------
        //--------------------

        #region METHODS

        /// <summary>
        /// Register a new system message.
        /// </summary>
        /// <param name="msgstr">Message ID.</param>
        /// <returns>0 - Something went wrong, otherwise returns ID to track the message.</returns>
        public int RegisterBroadcastSystemMessage(string msgstr)
        {
            return RegisterWindowMessage(msgstr);

        }


        /// <summary>
        /// Broadcast message.
        /// </summary>
        /// <param name="msg">Message ID.</param>
        /// <returns>True if the operation completed; otherwise false.</returns>
        public bool BroadcastSystemMessage(int msg)
        {
            try
            {
                // 0x10 is BSF_POSTMESSAGE, so the call posts and does not wait for receivers; 0x2
                // is BSF_IGNORECURRENTTASK, so this process does not receive its own message.
                int receiver = 0x00000008; //Broadcast the message to all listners.
                int flags = (0x00000010 | 0x00000002);
                // The API returns a positive value once the message is broadcast. wParam and lParam
                // are 0, so only the message ID carries meaning.
                if (BroadcastSystemMessage(flags, ref receiver, msg, 0, 0) <= 0)
                {
                    return false;
                }
                Logger.GetInstance("L").Log(System.Diagnostics.TraceLevel.Info, "Sent message {0}", msg.ToString());

                return true;
            }
            catch (Exception ex)
            {
                Logger.GetInstance("L").WriteLine(ex.ToString() + "BroadcastSystemMessage");
                return false;
            }
        }

        #endregion METHODS
    }
}
