/*
 * Fixed result strings, one per outcome of a switch action: success, an incompatible switch, a
 * refused login, a failed Telnet or SSH login or connection, a needed manual setup, denied access,
 * or any other failure.
 */
namespace PRIRETIA.SwitchInterface
{
    /// <summary>
    /// Result values of PRIRETIASwitchAction.Result; the callbacks compare against these.
    /// </summary>
    public class PRIRETIAStandardResponse
    {
        public const string Success = "Success";
        public const string Incompatible = "Incompatible";
        public const string InvalidCredentials = "Invalid credentials";
        public const string TelnetFailed = "Telnet failed";
        public const string SSHFailed = "SSH failed";
        public const string ManualConfigRequired = "Manual configuration required";
        public const string ConnectionFailed = "Connection failed";
        public const string AccessDenied = "Access denied";
        public const string Failed = "Failed";
    }
}
