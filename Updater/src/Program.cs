/*
 * Entry point that logs startup details, picks a run mode from the command line and either updates
 * invisibly or builds the GUI and single-instance messaging. With no argument the GUI is shown,
 * unless another Updater process exists, in which case "jumpListForeground" is sent to the first
 * instance instead. "-su" runs the controller's invisible update with no GUI, and "-ju" builds the
 * GUI and sends "jumpListUpdate". Any other argument, or more than one argument, makes Main return
 * at once. Worker handles these messages in the receiving instance by raising its window and, for
 * an update, starting a check.
 */
using System;
using System.Windows.Forms;
using System.Resources;
using System.Diagnostics;
using Galrotro.SingleInstance;
using System.Runtime.Remoting;
using Common;

namespace Updater
{
    static class Program
    {
        static private Gui theGui;
        static private Controller theController;

        // Use this to create single instance application: Tracker
        static Tracker tracker;

        // Use this to create single instance application: MessageReceiver
        static Worker worker;

        /// <summary>
        /// The main entry point.
        /// </summary>
        [STAThread]
        static void Main( string[] args )
        {
            // Start logging
            Logger.CreateInstance("Updater", "U");
            Logger.GetInstance("U").WriteLine("Galrotro Mobile WiFi Updater started.");
            Logger.GetInstance("U").WriteLine("Operating system: " + Helper.GetOsInfo());

            // The Launcher process list is only counted for the log and does not affect the chosen
            // mode.
            Process[] processes = Process.GetProcessesByName("Launcher");
            Logger.GetInstance("U").WriteLine("Number of Launcher processes: " + processes.Length);

            string[] commandlineArray = Environment.GetCommandLineArgs();
            string commandlineString = "Found following command line: " + Environment.NewLine + "\"";
            foreach(String anArg in commandlineArray) {
                commandlineString = commandlineString + anArg + " ";
            }
            Logger.GetInstance("U").WriteLine(commandlineString + "\"");

            bool hasGui = false; 
            bool hasIpc = false; 
            bool anotherInstanceRunning = false;
            // Element 0 of GetCommandLineArgs is the program itself, so a length of 1 means no
            // arguments were given.
            if(commandlineArray.Length == 1) {
                hasGui = true;
                Process[] updaterProcesses = Process.GetProcessesByName("Updater");
                // The process list includes the current process, so a count above 1 means some
                // other Updater is running.
                if(updaterProcesses.Length > 1) {
                    anotherInstanceRunning = true;
                }
            }
            else if(commandlineArray.Length == 2) {
                // The argument is lowered before comparing, so "-SU" and "-su" both select the
                // invisible update.
                if(commandlineArray[1].ToLower().Equals("-su")) {
                    hasGui = false;
                }
                else if(commandlineArray[1].ToLower().Equals("-ju")) {
                    // create GUI and send IPC signal
                    hasGui = true;
                    hasIpc = true;
                }
                else {
                    // Unknown command line option
                    return;
                }
            }
            else {
                // Unexpected number of command line options
                return;
            }

            theController = new Controller();

            if(hasGui) {
                theGui = new Gui();
                // The links are set in both directions before EstablishIpc, so the Worker built
                // there gets a GUI that already knows its controller.
                theGui.SetControllerReference(theController);
                theController.SetGuiReference(theGui);

                // This must come before SendIpcMessage, which uses the tracker that EstablishIpc
                // assigns.
                EstablishIpc();

                if(hasIpc) {
                    // A Jumplist entry has been clicked.
                    SendIpcMessage("jumpListUpdate");
                }
                else {
                    if(anotherInstanceRunning) {
                        SendIpcMessage("jumpListForeground");
                    }
                    else {
                        // Nothing special, just show the GUI
                        theGui.Show();
                        // Run is called without a form, so the message loop does not end just
                        // because the form closes.
                        Application.Run();
                    }
                }
            }
            else {
                // Do an invisible update, no GUI used
                theController.RunInvisible();
            }
        }


        private static void EstablishIpc()
        {
            Logger.GetInstance("U").WriteLine(string.Empty);

            // The worker is created before the tracker because the tracker's callback,
            // SingleInstance, returns this field.
            worker = new Worker(theGui, theController);

            // Use the tracker to track the first instance
            tracker = new Tracker(Logger.GetInstance("U"), "Global\\Galrotro-Mobile-WiFi-Updater", new RetrieveInstance(SingleInstance));
            if(tracker.IsFirstInstance)
                Logger.GetInstance("U").WriteLine("This is the one and only instance."); // On Application Startup
            else
                Logger.GetInstance("U").WriteLine("This is NOT the one and only instance.");
        }

        private static void SendIpcMessage(string message)
        {
            Logger.GetInstance("U").WriteLine("Send message to first instance and exit.");
            tracker.SendMessageToFirstInstance(message);
        }

        /// <summary>
        /// Callback handed to the Tracker. It returns whatever worker EstablishIpc stored.
        /// </summary>
        static ISingleInstance SingleInstance()
        {
            return worker;
        }


    } // class



    /// <summary>
    /// Deriving from MarshalByRefObject lets remoting callers act on this object inside the
    /// instance that owns it.
    /// </summary>
    public class Worker :  MarshalByRefObject, ISingleInstance
	{
        private Gui theGui = null;
        private Controller theController = null;

        public Worker(Gui theGuiRef, Controller theControllerRef)
		{
            theGui = theGuiRef;
            theController = theControllerRef;
		}

		#region ISingleInstance Members

		public void OnMessageReceived(MessageEventArgs e)
		{
            Logger.GetInstance("U").WriteLine(string.Empty);

            // A missing event or message is logged and otherwise ignored.
            if((e == null) || (e.Message == null))
			{
                Logger.GetInstance("U").WriteLine("Message is null.");
			}
			else
			{
                Logger.GetInstance("U").WriteLine("Message: " + e.Message);
				// Messages other than the two known strings are only logged.
				if(e.Message.Equals("jumpListUpdate"))
				{
                    // The GUI steps are skipped when no GUI reference was given, but the
                    // controller is still asked to check.
                    if(theGui != null) {
                        BringGuiToFront(theGui);
                        // The check-now button is disabled before the check starts.
                        theGui.SetControlEnabled("btnUpdatesCheckNow", false);
                    }
                    theController.CheckNowButtonPressed();
				}
                else if(e.Message.Equals("jumpListForeground")) {
                    if(theGui != null) {
                        BringGuiToFront(theGui);
                    }
                }
			}
		}

		/// <summary>
		/// A new instance only causes an empty log line here.
		/// </summary>
		public void OnNewInstanceCreated(MessageEventArgs e)
		{
            Logger.GetInstance("U").WriteLine(string.Empty);
		}

		#endregion

        void BringGuiToFront(Gui theGui)
        {
            Logger.GetInstance("U").WriteLine(string.Empty);

            theGui.BringToFrontWrapper();
        }

    }
    
}
