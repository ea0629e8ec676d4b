/*
 * Starts outside programs for the launcher: the default browser once a URL answers, a device
 * conversion command, and an elevated updater once the configured period has passed. LaunchBrowser
 * stores the URL in the static browserUrl field, which the thread-pool body LaunchBrowserAsync and
 * its completion callback LaunchBrowserAsyncDone both read. CallConversionTool splits a command
 * string into program and arguments and hands a prepared Process to a BackgroundWorker, which runs
 * it and waits for it. CallUpdaterTool works on the caller's thread: it uses registry values to
 * decide whether to start Updater.exe elevated, and then records the start time.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.ComponentModel;
using Microsoft.Win32;
using System.Globalization;

using Common;

namespace Galrotro.Launcher
{
    static class Externals
    {
        /// <summary>
        /// Shared by LaunchBrowser and both asynchronous methods. A second LaunchBrowser call
        /// replaces the value that an earlier, still-polling LaunchBrowserAsync reads.
        /// </summary>
        static string browserUrl = string.Empty;

        internal static void LaunchBrowser(string url)
        {
            Logger.GetInstance("L").WriteLine(string.Empty);

            browserUrl = url;

            // An empty URL returns here without queueing any work or polling.
            if (browserUrl.Equals(string.Empty))
            {
                Logger.GetInstance("L").WriteLine("Can't start default browser, since URL from OpCo file is empty.");
                return;
            }

            try
            {
                // The delegate object itself is passed as the async state, so
                // LaunchBrowserAsyncDone can cast it back and call EndInvoke on the same instance.
                Action<Object> myDelegate = new Action<Object>(LaunchBrowserAsync);
                AsyncCallback myCallback = new AsyncCallback(LaunchBrowserAsyncDone);

                // Runs on a thread-pool thread; the callback ends it and logs an exception from
                // LaunchBrowserAsync.
                myDelegate.BeginInvoke(null, myCallback, myDelegate);
            }
            catch (Exception e)
            {
                Logger.GetInstance("L").WriteLine("Can't start default browser with URL \"" + browserUrl + "\"" + Environment.NewLine + e.ToString());
            }
        }


        /// <summary>
        /// Polls browserUrl with Helper.WebFetch until that returns non-null, then passes the URL
        /// to Process.Start, which opens it with the shell's default handler.
        /// </summary>
        private static void LaunchBrowserAsync(Object obj)
        {
            Logger.GetInstance("L").WriteLine(string.Empty);

            // There are at most 50 fetches with 3000 ms sleeps. Every failure, the 50th included,
            // is followed by a sleep, so a URL that never answers delays the start by 50 × 3000 ms
            // = 150 s.
            Int32 tries = 50;
            Int32 milliseconds = 3000;

            do
            {
                // Any non-null result counts as reachable and leaves the loop without sleeping.
                if (null != Helper.WebFetch(browserUrl))
                {
                    break;
                }

                tries--;

                // Reaching zero only changes the log text. The loop then ends and the browser is
                // still started below, so the URL is opened whether or not it ever answered.
                if (tries == 0)
                {
                    Logger.GetInstance("L").WriteLine("Can't reach \"" + browserUrl + "\". Will not try again.");
                }
                else
                {
                    Logger.GetInstance("L").WriteLine("Can't reach \"" + browserUrl + "\". Will try again in " + milliseconds + " ms.");
                }

                //Try a maximum of 'tries' time with a sleep time of 'milliseconds' for connections
                System.Threading.Thread.Sleep(milliseconds);

            } while (tries > 0);

            Logger.GetInstance("L").WriteLine("Starting default browser asynchronous with URL \"" + browserUrl + "\"");
            // An exception thrown here reaches EndInvoke in LaunchBrowserAsyncDone and is logged
            // there.
            System.Diagnostics.Process.Start(browserUrl);
        }


        /// <summary>
        /// Runs on the pool thread when LaunchBrowserAsync ends. EndInvoke rethrows whatever that
        /// method threw, which is why it sits inside a try.
        /// </summary>
        private static void LaunchBrowserAsyncDone(IAsyncResult ar)
        {
            Logger.GetInstance("L").WriteLine(string.Empty);

            try
            {
                ((Action<Object>)ar.AsyncState).EndInvoke(ar);
            }
            catch (Exception e)
            {
                Logger.GetInstance("L").WriteLine("Can't start default browser with URL \"" + browserUrl + "\"" + Environment.NewLine + e.ToString());
            }
        }


        /// <summary>
        /// Starts a device's command without waiting for it. The Process is set up here, then
        /// started and awaited on a BackgroundWorker thread, so this method returns at once.
        /// </summary>
        internal static void CallConversionTool(string ejectCmd)
        {
            Logger.GetInstance("L").WriteLine("Command: " + ejectCmd);
            
            // An empty command has already been logged above and is ignored.
            if (ejectCmd.Equals(string.Empty))
            {
                return;
            }

            string commandLineTool = null;
            string commandLineArgs = null;

            #region COMMAND_LINE_STUFF

            // Everything before the first space is the program, and the rest, trimmed, is its
            // arguments. For example, "tool.exe /a /b" gives "tool.exe" and "/a /b". A command
            // with no space runs as it stands, with no arguments.
            int pos = ejectCmd.IndexOf(" ");

            if (pos == -1)
            {
                commandLineTool = ejectCmd;
                commandLineArgs = string.Empty;
            }
            else
            {
                commandLineTool = ejectCmd.Substring(0, pos).Trim();
                commandLineArgs = ejectCmd.Substring(pos, ejectCmd.Length - pos).Trim();
            }

            #endregion

            Process process = new Process();
            process.StartInfo.FileName = commandLineTool;
            process.StartInfo.Arguments = commandLineArgs;

            Logger.GetInstance("L").Log(System.Diagnostics.TraceLevel.Info, "Now calling device conversion tool: \"" + ejectCmd + "\"");
            

            try
            {
                // No RunWorkerCompleted handler is attached. CallConversionToolAsync catches and
                // logs its own errors, and ownership of the Process passes to it.
                BackgroundWorker bw = new BackgroundWorker();
                bw.DoWork += new DoWorkEventHandler(CallConversionToolAsync);
                bw.RunWorkerAsync(process);
            }
            catch (Exception e)
            {
                Logger.GetInstance("L").WriteLine("Can't start device conversion tool: \"" + ejectCmd + "\"");
                Logger.GetInstance("L").WriteLine(e.ToString());
            }
        }


        private static void CallConversionToolAsync(object sender, DoWorkEventArgs e)
        {
            // Receives the Process built by CallConversionTool through DoWorkEventArgs.Argument
            // and disposes it on both the success and the failure path.
            Process process  = (Process)e.Argument;

            Logger.GetInstance("L").WriteLine("Starting conversion tool asynchronous ...");

            try
            {
                //"Disables the shell from being used to invoke the process."
                process.StartInfo.UseShellExecute = false;
                
                // With the shell disabled, FileName must name an executable file; a program that
                // cannot be found makes Start throw, and the catch below logs it.
                process.Start();
                // Blocks only this worker thread until the tool exits, so the log line below marks
                // the tool's end.
                process.WaitForExit();

                Logger.GetInstance("L").WriteLine("Conversion tool has finished!");
                process.Close();
                process.Dispose();
            }
            catch (Exception ex)
            {
                Logger.GetInstance("L").WriteLine("Can't start conversion tool asynchronous. " + ex.ToString());
                process.Dispose();
            }
        }


        /// <summary>
        /// Decides from registry values whether the update period has passed. If it has, starts
        /// Updater.exe elevated and stores the start time. Each earlier failure is logged and
        /// returns without starting anything.
        /// </summary>
        internal static void CallUpdaterTool()
        {
            Logger.GetInstance("L").WriteLine(string.Empty);

            // An empty LastUpdate under HKCU falls back to InstallDateTime under HKLM;
            // CreateUpdaterRegistryKeys writes an empty value when it found no install date.
            string lastUpdateString = Helper.GetRegistryKeyValue(Logger.GetInstance("L"), Registry.CurrentUser, Helper.RegistyPathLordeTo, "LastUpdate");
        
            //Get last update.
            if (lastUpdateString.Equals(string.Empty))
            {
                Logger.GetInstance("L").WriteLine("Registry value \"LastUpdate\" is empty, but should contain at least installation date.");
                lastUpdateString = Helper.GetRegistryKeyValue(Logger.GetInstance("L"), Registry.LocalMachine, Helper.RegistyPathLordeTo, "InstallDateTime");
                Logger.GetInstance("L").WriteLine("Using installation date instead...");
            }

            DateTime lastUpdateTime;

            try
            {
                // Only the exact 14-digit form yyyyMMddHHmmss parses. An empty string, as when
                // both values are missing, throws here and ends the method, so no update starts.
                lastUpdateTime = DateTime.ParseExact(lastUpdateString, "yyyyMMddHHmmss", System.Globalization.CultureInfo.CurrentCulture);
            }
            catch
            {
                Logger.GetInstance("L").WriteLine("Can't convert date \"" + lastUpdateString + "\".");
                return;
            }

            //Get updating period.
            string updating;

            try
            {
                updating = Helper.GetRegistryKeyValue(Logger.GetInstance("L"), Registry.CurrentUser, Helper.RegistyPathLordeTo, "Updating");
            }
            catch
            {
                Logger.GetInstance("L").WriteLine("Can't read registry key \"Updating\".");
                return;
            }

            //Convert updating period into a time span.
            TimeSpan updatingTimeSpan;

            // The match is exact and case-sensitive: "Weekly" or an empty value falls to default
            // and, like "never", starts nothing. A month counts as 30 days.
            switch (updating)
            {
                case "monthly": updatingTimeSpan = TimeSpan.FromDays(30);
                    break;

                case "weekly": updatingTimeSpan = TimeSpan.FromDays(7);
                    break;

                case "daily": updatingTimeSpan = TimeSpan.FromDays(1);
                    break;

                case "never":
                    Logger.GetInstance("L").WriteLine("Updating period is \"" + updating + "\"");
                    Logger.GetInstance("L").WriteLine("Will not start Updater!");
                    return;

                default:
                    Logger.GetInstance("L").WriteLine("There is no valid updating period in registry: \"" + updating + "\"");
                    Logger.GetInstance("L").WriteLine("Will not start Updater!");
                    return;
            }

            //Check if updating period is exceeded.
            DateTime updateSchedule = lastUpdateTime + updatingTimeSpan;

            // Example: with a weekly period and a last update ten days ago, the schedule lies
            // three days in the past, Now is later, and the updater starts. With a last update
            // four days ago, the method returns below.
            if (DateTime.Now > updateSchedule)
            {
                Logger.GetInstance("L").WriteLine("Update period exceeded. Will start Updater.");
            }
            else
            {
                Logger.GetInstance("L").WriteLine("Update period not yet exceeded. Will not start Updater.");
                return;
            }


            //Check if Updater tool exists.
            string setupDir = Helper.GetRegistryKeyValue(Logger.GetInstance("L"), Registry.LocalMachine, Helper.RegistyPathLordeTo, "SetupDirectory");
            // SetupDirectory is read from HKLM and Updater.exe is expected directly inside it. A
            // missing file ends the method before any timestamp is written.
            string updaterTool = setupDir + Path.DirectorySeparatorChar + "Updater.exe";
            string updaterArgs = "-su";

            if (!File.Exists(updaterTool))
            {
                Logger.GetInstance("L").WriteLine("Can't find " + updaterTool);
                return;
            }

            Logger.GetInstance("L").Log(System.Diagnostics.TraceLevel.Info, "Now calling updater tool: \"" + updaterTool + " " + updaterArgs + "\"");

            //Start Updater tool.
            try
            {
                Process process = new Process();
                process.StartInfo.FileName = updaterTool;
                process.StartInfo.Arguments = updaterArgs;
                process.StartInfo.UseShellExecute = true; // The "runas" verb needs the shell: the updater starts elevated.

                process.StartInfo.Verb = "runas";

                // Dispose right after Start only releases this Process object; the started updater
                // keeps running.
                process.Start();
                process.Dispose();

                // Save current date/time to prevent multiple updater start while it's running
                Helper.SetRegistryKeyValue(Logger.GetInstance("L"), Registry.CurrentUser, Helper.RegistyPathLordeTo, "LastUpdate", System.DateTime.Now.ToString( "yyyyMMddHHmmss" ));
                // The same timestamp is mirrored into the HKLM backup path that
                // CreateUpdaterRegistryKeys also fills.
                Helper.SetRegistryKeyValue(Logger.GetInstance("L"), Registry.LocalMachine, Helper.RegistyPathLordeTo_CurrentUserBackup, "LastUpdate", System.DateTime.Now.ToString( "yyyyMMddHHmmss" ));
            }
            catch (Exception e)
            {
                Logger.GetInstance("L").WriteLine("Can't start updater tool: \"" + updaterTool + " " + updaterArgs + "\"");
                Logger.GetInstance("L").WriteLine(e.ToString());
            }
        }
    }
}
