using System;
using System.Diagnostics;
using System.Windows.Forms;

using Galrotro.Base.Win32;
using Galrotro.SingleInstance;

using Common;

namespace Galrotro.Launcher
{

    /// <summary>
    /// SYNOPSIS:    Launcher.exe
    /// </summary>
    public class Launcher
    {
        /// <summary>
        /// Static so that SingleInstance can hand it out; it stays null until Main assigns it
        /// below.
        /// </summary>
        private static Worker worker;
        
        [STAThread]
        private static void Main(string[] args)
        {
            Tracker tracker = null;

            Logger.CreateInstance("Launcher", "L");
            Logger.GetInstance("L").WriteLine("Galrotro Mobile WiFi Launcher started.");

            Logger.GetInstance("L").WriteLine("Operating system: " + Helper.GetOsInfo());

            // Dump registry for debugging purposes
            Helper.DumpRegistry( Logger.GetInstance("L"), false );

            // Cancel Windows AutoPlay in order to avoid that Windows pops up a dialog when device mounts
            AutoPlayCanceller autoPlayCanceller = new AutoPlayCanceller();
            // Runs before the single-instance check, so AutoPlay is cancelled on every start,
            // including a second copy that exits right away.
            autoPlayCanceller.DoCancel();
            Logger.GetInstance("L").WriteLine("Autoplay cancelled.");

            try
            {
                // Created before the Tracker so that the RetrieveInstance callback never returns
                // null.
                worker = new Worker();
                // Every copy of the launcher must use this same name to find the first instance; a
                // different name lets two copies run side by side.
                tracker = new Tracker(Logger.GetInstance("L"), "Global\\Galrotro-Mobile-WiFi-Launcher", new RetrieveInstance(SingleInstance));

                if (tracker.IsFirstInstance)
                {
                    Logger.GetInstance("L").WriteLine("This is the one and only Launcher instance.");

                    // The result of Initialize is not checked, so the message loop starts even
                    // when it returns false.
                    worker.Initialize();

                    // Called without arguments, Run() just keeps one thread running. As soon as
                    // Application.Exit() is called, the application message loop is stopped.
                    Application.Run();

                    Logger.GetInstance("L").WriteLine("Galrotro Mobile Wifi Browser Launcher exiting.");
                }
                else
                {
                    Logger.GetInstance("L").WriteLine("This is NOT the one and only Launcher instance.");

                    // Example: "PID=0042|TIME=16:33:00:125|MSG=Not the first instance!"; D4 pads
                    // the PID to at least four digits.
                    String msg = "PID=" + Process.GetCurrentProcess().Id.ToString("D4") + "|TIME=" + DateTime.Now.ToString("HH:mm:ss:fff") + "|MSG=Not the first instance!";
                    Logger.GetInstance("L").WriteLine(msg);

                    // Send the message to the first launcher instance.
                    Logger.GetInstance("L").WriteLine("Now sending message to first Launcher instance...");
                    tracker.SendMessageToFirstInstance(msg);
                }
            }
            catch (Exception e)
            {
                // Exceptions are logged and swallowed, so the process still ends normally.
                Logger.GetInstance("L").WriteLine("Main: " + e.ToString());
            }
            finally
            {
                Logger.GetInstance("L").WriteLine("Finally");

                // tracker stays null when the Worker or Tracker constructor throws.
                if (tracker != null)
                {
                    tracker.Dispose();
                }
            }
        }


        /// <summary>
        /// This function returns the current instance. 
        /// </summary>
        /// 
        /// <returns> A reference to the instance. </returns>
        private static ISingleInstance SingleInstance()
        {
            // Returns the static worker, which is null until Main has set it.
            return worker;
        }
    }
}
