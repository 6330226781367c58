/*
 * Decides whether the current user may act on a switch and returns that verdict, writing a server
 * event log entry for both outcomes.
 */
using VideoOS.Platform;
using VideoOS.Platform.Login;

namespace ZenroNia
{
    class PRIRETIAUserAccessControl
    {
        static public bool CheckAndLogAccess(string action, string switchAddress)
        {
            var loginSettings = LoginSettingsCache.GetLoginSettings(EnvironmentManager.Instance.MasterSite);

            //switch considered to be in value set
            (bool valueSet, string errorMessage) result = PRIRETIA.Utilities.CheckSwitchAccess(switchAddress);
            // On denial two warnings are logged: first who was refused and for which action, then
            // the reason given by the access check.
            if (!result.valueSet)         
            {
                //log the access failure using the internal method EventServerLog - so admins can view it
                PRIRETIA.Utilities.EventServerLog("Milestone Plugin: " + loginSettings.UserName + " access denied to " + switchAddress + " for: " + action, System.Diagnostics.EventLogEntryType.Warning, 0);
                PRIRETIA.Utilities.EventServerLog("Milestone Plugin: " + result.errorMessage, System.Diagnostics.EventLogEntryType.Warning, 0);
                return false;
            }
            else
            {
                // Granted actions are also logged, as information entries naming the user, the
                // switch and the action.
                PRIRETIA.Utilities.EventServerLog("Milestone Plugin: " + loginSettings.UserName + " initiated on " + switchAddress + ": " + action, System.Diagnostics.EventLogEntryType.Information, 0);
                return true;
            }            
        }
    }
}
