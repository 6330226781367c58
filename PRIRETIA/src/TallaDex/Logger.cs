using System;
using System.Reflection;
using System.Diagnostics;
using VideoOS.Platform.Login;
using VideoOS.Platform;

namespace TallaDex
{
    class Logger
    {
        static public void Event(string message, int id = 0)
        {
            // Records the signed-in user of the master site so each entry names who started the
            // action.
            var loginSettings = LoginSettingsCache.GetLoginSettings(EnvironmentManager.Instance.MasterSite);
            
            // The event log source must already be registered, or writing the entry fails.
            using (EventLog e = new EventLog {  Source = "FenneVel" })
            {
                e.WriteEntry("Milestone Plugin: " + loginSettings.UserName + " initiated: " + message, EventLogEntryType.Information, id);
            }
        }

        //Error is the standard logging mechanism - use EventServerLog for specific user messages that can be shown in eventlog
        static public void Error(string message)
        {
            // Look up the stack frame for the method that called this for the sourceName.
            // This requires that the method instanting the logger is NOT an iterator method.
            String sourceMethodName = new StackTrace().GetFrame(1).GetMethod().Name;                        

            // The caller's method name is appended so platform log entries show where an error
            // came from.
            string sourceName = "PRIRETIASwitchBackend:" + sourceMethodName;
            EnvironmentManager.Instance.Log(true, sourceName, message, null);
        }

        /// <summary>
        /// Debug output is off until ControlDebug(true) is called; the flag is shared by all
        /// callers.
        /// </summary>
        static bool _debug = false;
        static public void Debug(string message)
        {
            if (_debug)
            {
                // Look up the stack frame for the method that called this for the sourceName.
                // This requires that the method instanting the logger is NOT an iterator method.
                String sourceMethodName = new StackTrace().GetFrame(1).GetMethod().Name;

                string sourceName = "PRIRETIASwitchBackend:" + sourceMethodName;
                // Unlike Error, this passes false as the first Log argument.
                EnvironmentManager.Instance.Log(false, sourceName, message, null);
            }
        }

        static public void ControlDebug(bool state)
        {
            _debug = state;
        }
    }
}
