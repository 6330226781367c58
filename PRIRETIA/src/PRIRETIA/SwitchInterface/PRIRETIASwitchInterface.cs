/*
 * Runs switch operations off the caller's thread. QueueSwitchAction adds a request to one shared
 * list and wakes a single worker thread, started on first use, which takes requests oldest first
 * and runs them one at a time. Run picks the credentials and dispatches on the action name to
 * methods that reach the switch over HTTPS through RestClient and over a Telnet or SSH CLI; these
 * write Result, Details and loaded properties into the PRIRETIASwitchAction. Each of these methods
 * sets Result or throws, and the worker turns an exception into Failed before it calls the
 * callback. _queue is both the lock and the monitor for Wait and Pulse.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text.Json;
using System.Threading;
using CliInterface;
using JalraFen;
using TallaDex;
using ZenroNia;

namespace PRIRETIA.SwitchInterface
{
    /// <summary>
    /// The switch back end: queued actions run one at a time on a worker thread, over the switch's HTTPS
    /// interface and its CLI (Telnet or SSH). Each result goes to the caller's callback, on the owner's
    /// thread when the owner is a Windows Forms control.
    /// </summary>
    public class PRIRETIASwitchInterface
    {
        public static PRIRETIASwitchInterface Instance { get; } = new PRIRETIASwitchInterface();

        /// <summary>
        /// Paths of the switch's REST interface; the schema must list every required path.
        /// </summary>
        internal const string SchemaPath = "/api/schema";
        /// <summary>
        /// Prefixes for a port or service name: for port1.0.3 the port path is
        /// /api/interface/port1.0.3, and for SSH the service path is /api/service/ssh.
        /// </summary>
        internal const string PortPath = "/api/interface/";
        internal const string ServicePath = "/api/service/";
        /// <summary>
        /// Handed, with the schema text, to ValviLia.API.CheckCompatibility; a false answer makes
        /// the action Incompatible.
        /// </summary>
        internal static readonly List<string> RequiredPaths = new List<string> { "/api/interface", "/api/interface/*", "/api/service", "/api/service/*" };

        /// <summary>
        /// As regular expressions, PromptPattern matches output ending in &gt; or # with optional
        /// trailing spaces, and LoginFailedPattern matches output ending in incorrect or in a new
        /// Username: prompt.
        /// </summary>
        private const string PromptPattern = "[>#] *$";
        private const string LoginFailedPattern = "(incorrect|Username: *)$";
        /// <summary>
        /// The cap counts waiting requests only. The request the worker is running has already been
        /// removed, so up to 51 can be outstanding.
        /// </summary>
        private const int MaxQueued = 50;

        /// <summary>
        /// Everything the worker needs for one action. Owner goes back to the callback as its first
        /// argument; OwnerTag only serves cancellation.
        /// </summary>
        private class Request
        {
            public object Owner;
            public string OwnerTag;
            public PRIRETIASwitchOperationCallback Callback;
            public PRIRETIASwitchProperties Properties;
            public int TimeoutMs;
            public PRIRETIASwitchAction Action;
        }

        private readonly List<Request> _queue = new List<Request>();
        private Thread _worker;
        private int _lastRequestId = 0;

        /// <summary>
        /// Queues an action and returns its request id, or -1 when the queue is full.
        /// </summary>
        public int QueueSwitchAction(object owner, string ownerTag, string switchAddress, string switchPort, string action, PRIRETIASwitchOperationCallback callback, PRIRETIASwitchProperties properties, int timeoutMs)
        {
            lock (_queue)
            {
                // A full queue returns -1 without queueing anything, and that callback is never
                // called.
                if (_queue.Count >= MaxQueued)
                    return -1;

                Request request = new Request
                {
                    Owner = owner,
                    OwnerTag = ownerTag,
                    Callback = callback,
                    Properties = properties,
                    TimeoutMs = timeoutMs,
                    Action = new PRIRETIASwitchAction { RequestId = ++_lastRequestId, SwitchAddress = switchAddress, SwitchPort = switchPort, Action = action }
                };
                _queue.Add(request);

                // Created once, under the lock, so two callers cannot both start one. The worker
                // loops for ever and, as a background thread, does not keep the process alive.
                if (_worker == null)
                {
                    _worker = new Thread(Worker) { IsBackground = true, Name = "PRIRETIASwitchInterface" };
                    _worker.Start();
                }
                // Wakes the worker if it is waiting in Monitor.Wait. If it is busy, the pulse is
                // lost, but the worker checks Count again before it waits, so the request is still
                // taken.
                Monitor.Pulse(_queue);
                return request.Action.RequestId;
            }
        }

        /// <summary>
        /// Drops the queued requests of ownerTag: the one with requestId, or all of them for -1. A request
        /// already running still answers.
        /// </summary>
        public void CancelQueuedRequests(int requestId, string ownerTag)
        {
            lock (_queue)
            {
                // OwnerTag is compared by string value, so a null ownerTag matches requests queued
                // with null. Removed requests never reach their callback.
                _queue.RemoveAll(r => (r.OwnerTag == ownerTag) && ((requestId == -1) || (r.Action.RequestId == requestId)));
            }
        }

        private void Worker()
        {
            while (true)
            {
                Request request;
                lock (_queue)
                {
                    while (_queue.Count == 0)
                        Monitor.Wait(_queue);
                    request = _queue[0];
                    _queue.RemoveAt(0);
                }

                // From here on the lock is not held, so queueing and cancelling do not wait for a
                // switch to answer.
                PRIRETIASwitchAction action = request.Action;
                try
                {
                    Run(request);
                }
                catch (Exception e)
                {
                    Logger.Error(action.Action + " on " + action.SwitchAddress + " failed: " + e.Message);
                    // The action can already hold partial data, for example the SwitchProperties
                    // from LoadSwitchPortsAndMacs; only Result and Details are overwritten.
                    action.Result = PRIRETIAStandardResponse.Failed;
                    action.Details = e.Message;
                }

                try
                {
                    // For an ISynchronizeInvoke owner that needs it, the callback is posted with
                    // BeginInvoke and runs later on the owner's thread, so this catch sees only
                    // failures to post. Otherwise the callback runs on the worker thread and holds
                    // up the next request until it returns.
                    if ((request.Owner is ISynchronizeInvoke invoker) && invoker.InvokeRequired)
                        invoker.BeginInvoke(request.Callback, new object[] { request.Owner, action });
                    else
                        request.Callback?.Invoke(request.Owner, action);
                }
                catch (Exception e)
                {
                    Logger.Error("Callback for " + action.Action + " failed: " + e.Message);
                }
            }
        }

        private void Run(Request request)
        {
            PRIRETIASwitchAction action = request.Action;
            string address = action.SwitchAddress;
            int timeoutMs = request.TimeoutMs;

            // Credentials sent by the caller win over the stored ones.
            (string username, string password, string mode) = Utilities.GetSwitchCredentials(address);
            // Sent values replace the stored ones only when present and non-empty; an empty
            // Password, for example, keeps the stored password.
            Dictionary<string, string> sent = request.Properties?.SwitchProperties;
            if (sent != null)
            {
                if (sent.TryGetValue("Username", out string u) && u != "") username = u;
                if (sent.TryGetValue("Password", out string p) && p != "") password = p;
                if (sent.TryGetValue("ConnectionMode", out string m) && m != "") mode = m;
            }
            // The one timeout applies to every HTTP request and CLI read of the action, so an
            // action with several steps can take several times as long.
            Credentials credentials = new Credentials { Address = address, Username = username, Password = password, Mode = mode, TimeoutMs = timeoutMs };

            switch (action.Action)
            {
                case "loginTest":
                    LoginTest(action, credentials);
                    break;
                case "saveSwitch":
                    // The CLI service is switched on only when ConnectionMode changed. When that
                    // fails, Result is already set and the login test is skipped; otherwise the
                    // login test checks the new settings.
                    if ((request.Properties != null) && request.Properties.ChangedProperties.Contains("ConnectionMode") && !EnableCliService(action, credentials))
                        break;
                    LoginTest(action, credentials);
                    break;
                case "loadSwitchPortsAndMacs":
                    LoadSwitchPortsAndMacs(action, credentials);
                    break;
                case "loadPort":
                    LoadPort(action, credentials);
                    break;
                case "savePort":
                    SavePort(action, credentials, request.Properties);
                    break;
                default:
                    action.Result = PRIRETIAStandardResponse.Failed;
                    action.Details = "Unknown action " + action.Action;
                    break;
            }
        }

        private class Credentials
        {
            public string Address, Username, Password, Mode;
            public int TimeoutMs;
        }

        private static string HttpFailure(ReturnCodes.Codes code)
        {
            // Only UnauthorizedError reads as wrong credentials; every other code counts as a
            // failed connection.
            return (code == ReturnCodes.Codes.UnauthorizedError) ? PRIRETIAStandardResponse.InvalidCredentials : PRIRETIAStandardResponse.ConnectionFailed;
        }

        private static string CliFailure(Credentials c)
        {
            // Only the exact text SSH selects SSH. Any other mode, including null or ssh, means
            // Telnet here and in OpenCli and EnableCliService.
            return (c.Mode == "SSH") ? PRIRETIAStandardResponse.SSHFailed : PRIRETIAStandardResponse.TelnetFailed;
        }

        /// <summary>
        /// HTTPS with the credentials, then a CLI login over the connection mode.
        /// </summary>
        private void LoginTest(PRIRETIASwitchAction action, Credentials c)
        {
            (ReturnCodes.Codes code, _) = RestClient.Request("GET", c.Address, SchemaPath, c.Username, c.Password, null, c.TimeoutMs);
            // The CLI is tried only once HTTPS accepts the credentials.
            if (code != ReturnCodes.Codes.Success)
            {
                action.Result = HttpFailure(code);
                return;
            }

            CliConnection cli = OpenCli(c);
            if (cli == null)
            {
                action.Result = CliFailure(c);
                return;
            }
            cli.Close();
            action.Result = PRIRETIAStandardResponse.Success;
        }

        /// <summary>
        /// Turns the connection mode's CLI service on over HTTPS; false when the action already has its result.
        /// </summary>
        private bool EnableCliService(PRIRETIASwitchAction action, Credentials c)
        {
            // Example: mode SSH sends PUT /api/service/ssh with body {"enabled":1}; any other mode
            // turns on telnet.
            string service = (c.Mode == "SSH") ? "ssh" : "telnet";
            (ReturnCodes.Codes code, _) = RestClient.Request("PUT", c.Address, ServicePath + service, c.Username, c.Password, "{\"enabled\":1}", c.TimeoutMs);
            if (code == ReturnCodes.Codes.Success)
                return true;

            // A switch without that service path, or one refusing the method, can only be set up
            // by hand, hence ManualConfigRequired rather than a connection failure.
            if ((code == ReturnCodes.Codes.NotFoundError) || (code == ReturnCodes.Codes.MethodNotAllowedError))
            {
                action.Result = PRIRETIAStandardResponse.ManualConfigRequired;
                action.Details = "the switch refused to enable " + service;
            }
            else
            {
                action.Result = HttpFailure(code);
            }
            return false;
        }

        /// <summary>
        /// Logs in over Telnet or SSH and waits for the prompt; null when that fails.
        /// </summary>
        private CliConnection OpenCli(Credentials c)
        {
            CliConnection cli = null;
            try
            {
                cli = (c.Mode == "SSH") ? (CliConnection)new SshConnection(c.Address, 22) : new TelnetConnection(c.Address, 23);
                cli.Login(c.Username, c.Password, c.TimeoutMs);
                // Only a return of 0 counts as logged in; anything else is logged as refused and
                // falls through to close the connection.
                if (cli.Read(out _, new[] { PromptPattern, LoginFailedPattern }, c.TimeoutMs) == 0)
                    return cli;
                Logger.Error(c.Mode + " login to " + c.Address + " refused");
            }
            catch (Exception e)
            {
                Logger.Error(c.Mode + " login to " + c.Address + " failed: " + e.Message);
            }
            cli?.Close();
            return null;
        }

        private string Command(CliConnection cli, Credentials c, string command)
        {
            cli.WriteLine(command);
            // A negative Read result becomes an exception. The caller's finally answers it by
            // closing the session, and the worker by reporting Failed.
            if (cli.Read(out string output, PromptPattern, c.TimeoutMs) < 0)
                throw new Exception("No prompt after " + command);
            return output;
        }

        /// <summary>
        /// Reads the switch's schema and checks it has every required path.
        /// </summary>
        private bool CheckCompatible(PRIRETIASwitchAction action, Credentials c)
        {
            (ReturnCodes.Codes code, string xml) = RestClient.Request("GET", c.Address, SchemaPath, c.Username, c.Password, null, c.TimeoutMs);
            if (code != ReturnCodes.Codes.Success)
            {
                action.Result = HttpFailure(code);
                return false;
            }
            if (!ValviLia.API.CheckCompatibility(xml, RequiredPaths, new Dictionary<string, bool>()))
            {
                action.Result = PRIRETIAStandardResponse.Incompatible;
                return false;
            }
            return true;
        }

        private void LoadSwitchPortsAndMacs(PRIRETIASwitchAction action, Credentials c)
        {
            // The properties are attached before any check, so even a failed action returns
            // ConnectionMode. SwitchCompatible is added only once the check passes.
            PRIRETIASwitchProperties properties = new PRIRETIASwitchProperties(c.Address);
            properties.SwitchProperties["ConnectionMode"] = c.Mode;
            action.SwitchProperties = properties;
            if (!CheckCompatible(action, c))
                return;
            properties.SwitchProperties["SwitchCompatible"] = "true";

            CliConnection cli = OpenCli(c);
            if (cli == null)
            {
                action.Result = CliFailure(c);
                return;
            }

            try
            {
                TableParser ports = new TableParser();
                ports.Parse(new[] { "Interface", "Status", "Protocol" }, Command(cli, c, "show interface brief"), false);
                // Only interfaces whose names start with port are kept (port1.0.3, for example,
                // but not vlan1); they are then ordered by
                // PRIRETIASwitchPortSorter.CompareTwoPorts.
                List<string> portList = ports.Table.Select(row => row["Interface"]).Where(port => port.StartsWith("port")).ToList();
                portList.Sort(PRIRETIASwitchPortSorter.CompareTwoPorts);
                foreach (string port in portList)
                {
                    properties.AddPortToMacAddressTable(port);
                }

                TableParser macs = new TableParser();
                macs.Parse(new[] { "VLAN", "Port", "MAC Address", "Type" }, Command(cli, c, "show mac address-table"), true);
                foreach (Dictionary<string, string> row in macs.Table)
                {
                    // MAC rows on ports outside that list are dropped, since AddMac is called only
                    // for ports that MacAddressTable already has as keys.
                    if (properties.MacAddressTable.ContainsKey(row["Port"]))
                        properties.AddMac(row["Port"], row["MAC Address"]);
                }
            }
            finally
            {
                cli.Close();
            }
            action.Result = PRIRETIAStandardResponse.Success;
        }

        private void LoadPort(PRIRETIASwitchAction action, Credentials c)
        {
            PRIRETIASwitchPortProperties port = new PRIRETIASwitchPortProperties(c.Address, action.SwitchPort);
            action.SwitchPortProperties = port;
            if (!CheckCompatible(action, c))
                return;

            (ReturnCodes.Codes code, JsonElement json) = RestClient.GetJson(c.Address, PortPath + action.SwitchPort, c.Username, c.Password, c.TimeoutMs);
            if (code != ReturnCodes.Codes.Success)
            {
                action.Result = HttpFailure(code);
                action.Details = code.ToString();
                return;
            }

            port.PortProperties["SwitchCompatible"] = "true";
            port.PortProperties["PortEnabled"] = Utilities.GetJsonPropertyBoolean(json, "enabled");
            port.PortProperties["PoEEnabled"] = Utilities.GetJsonPropertyBoolean(json, "poe-enabled");
            port.PortProperties["PortSecurity"] = Utilities.GetJsonPropertyBoolean(json, "port-security");
            port.PortProperties["PowerMaximum"] = Utilities.GetJsonProperty(json, "power-max", "Auto");
            port.PortProperties["PowerAllocation"] = Utilities.GetJsonProperty(json, "power-allocated", "0");
            port.PortProperties["PowerCurrentDraw"] = Utilities.GetJsonProperty(json, "power-draw", "0");
            port.PortProperties["SparePoEEnabled"] = Utilities.GetJsonPropertyBoolean(json, "spare-pair");
            action.Result = PRIRETIAStandardResponse.Success;
        }

        /// <summary>
        /// Checks the user's access, configures the changed port and PoE state over the CLI, then reads
        /// the port again.
        /// </summary>
        private void SavePort(PRIRETIASwitchAction action, Credentials c, PRIRETIASwitchProperties properties)
        {
            PRIRETIASwitchPortProperties port = null;
            // The settings come from the sent properties, under the action's port name. Without
            // them, nothing is sent to the switch.
            properties?.PortPropertiesTable.TryGetValue(action.SwitchPort, out port);
            if (port == null)
            {
                action.Result = PRIRETIAStandardResponse.Failed;
                action.Details = "No port settings to save";
                return;
            }

            // Example: PortEnabled changed to false and PoEEnabled to true give PortEnabled=false,
            // PoEEnabled=true. That text goes, with the port name and switch address, to
            // CheckAndLogAccess.
            string changes = string.Join(", ", port.ChangedProperties.Select(p => p + "=" + port.PortProperties[p]));
            // Access is checked before any CLI connection, so a refusal sets AccessDenied and
            // changes nothing on the switch.
            if (!PRIRETIAUserAccessControl.CheckAndLogAccess("port " + action.SwitchPort + " " + changes, c.Address))
            {
                action.Result = PRIRETIAStandardResponse.AccessDenied;
                return;
            }

            CliConnection cli = OpenCli(c);
            if (cli == null)
            {
                action.Result = CliFailure(c);
                return;
            }

            try
            {
                Command(cli, c, "configure terminal");
                Command(cli, c, "interface " + action.SwitchPort);
                // Only the exact text true enables. Any other value, such as false or empty, sends
                // shutdown, and the PoE flag works likewise.
                if (port.ChangedProperties.Contains("PortEnabled"))
                    Command(cli, c, (port.PortProperties["PortEnabled"] == "true") ? "no shutdown" : "shutdown");
                if (port.ChangedProperties.Contains("PoEEnabled"))
                    Command(cli, c, (port.PortProperties["PoEEnabled"] == "true") ? "power-inline enable" : "no power-inline enable");
                Command(cli, c, "end");
            }
            finally
            {
                cli.Close();
            }

            // The port is read again over HTTPS, so Result and a fresh SwitchPortProperties show
            // the switch's state after the change, and a failed re-read makes the save report that
            // failure. A CLI exception above skips this step.
            LoadPort(action, c);
        }
    }
}
