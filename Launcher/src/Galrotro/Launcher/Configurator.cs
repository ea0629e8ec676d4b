/*
 * Switches the shared operating-system message pump on or off on request, logging every outcome
 * and returning whether the requested change took effect.
 */
using System.Diagnostics;
using Galrotro.CppInternals.OperatingSystemMessagePump;
using Common;

namespace Galrotro.Launcher
{
    public static class Configurator
    {
        #region Public Methods

        /// <summary>
        /// Passing true calls Start and passing false calls Stop; the return value is that call's
        /// result, or false when no pump object is available.
        /// </summary>
        public static bool ConfigureOperatingSystemMessagePump(bool turnItOn)
        {
            // #####
            // get message pump (get if available, create if necessary)
            // ##########

            OperatingSystemMessagePump messagePump = OperatingSystemMessagePump.GetObject();

            // Returning here keeps a null pump from being dereferenced below, so callers get false
            // without any start or stop attempt.
            if (messagePump == null)    // if IPC doesn't work, messagePump is null
            {
                Logger.GetInstance("L").Log(TraceLevel.Error, "ConfigureOperatingSystemMessagePump: message pump is missing");
                return false;
            }

            // ##########

            // start
            if (turnItOn)
            {
                bool startResult = messagePump.Start();
                if (startResult)
                {
                    Logger.GetInstance("L").Log(TraceLevel.Info, "ConfigureOperatingSystemMessagePump: message pump is turned on");
                    return true;
                }
                else
                {
                    Logger.GetInstance("L").Log(TraceLevel.Error, "ConfigureOperatingSystemMessagePump: message pump is NOT turned on");
                    return false;
                }
            }
            else    // stop
            {
                // Reached whenever turnItOn is false, so a caller that shuts down with false
                // relies on this branch to stop message reception.
                bool stopResult = messagePump.Stop();
                if (stopResult)
                {
                    Logger.GetInstance("L").Log(TraceLevel.Info, "ConfigureOperatingSystemMessagePump: message pump is turned off");
                    return true;
                }
                else
                {
                    Logger.GetInstance("L").Log(TraceLevel.Error, "ConfigureOperatingSystemMessagePump: message pump is NOT turned off");
                    return false;
                }
            }
        }

        #endregion
    }
}
