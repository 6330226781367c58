/*
 * End-to-end tests drive switch actions through the singleton PRIRETIASwitchInterface queue
 * against a SwitchStandIn at its own address. RunAction queues one action with a completion
 * callback and blocks until that callback fires, then checks that the request id matches. Sent
 * builds the property set that a login test or a connection-mode save submits. The tests cover
 * login outcomes per connection mode, RestClient's mapping of HTTP answers to return codes, an
 * unreachable address, and side panel port loads and saves gated by the signed-in role and
 * recorded in the event log.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using JalraFen;
using PRIRETIA.SwitchInterface;
using VideoOS.Platform;
using Xunit;

namespace PRIRETIA.Tests
{
    public class SwitchBackEndTests
    {
        /// <summary>Queues one action as its caller does and waits for the callback.</summary>
        internal static PRIRETIASwitchAction RunAction(string address, string action, PRIRETIASwitchProperties properties = null, string port = null, string tag = "test")
        {
            // The callback runs on another thread, and the event hands its result back. The
            // 60-second wait turns a hung action into a test failure instead of a hang; the queued
            // action itself gets a 10000 ms timeout.
            PRIRETIASwitchAction result = null;
            var done = new ManualResetEvent(false);
            int id = PRIRETIASwitchInterface.Instance.QueueSwitchAction(new object(), tag, address, port, action, (owner, a) => { result = a; done.Set(); }, properties, 10000);
            Assert.True(done.WaitOne(60000), action + " did not answer");
            // A matching id shows that the callback answered this queued request.
            Assert.Equal(id, result.RequestId);
            return result;
        }

        /// <summary>The properties LoginTestButton_Click and ConfigureSwitchConnectionMode send.</summary>
        static PRIRETIASwitchProperties Sent(string address, string password, string mode, bool modeChanged = false)
        {
            var properties = new PRIRETIASwitchProperties(address);
            // Clear removes any settings the constructor added, so only the three sent keys
            // remain.
            properties.SwitchProperties.Clear();
            properties.SwitchProperties.Add("Username", "manager");
            properties.SwitchProperties.Add("Password", password);
            properties.SwitchProperties.Add("ConnectionMode", mode);
            // The saveSwitch step passes ConnectionMode as changed, while the login tests leave
            // ChangedProperties empty.
            if (modeChanged) properties.ChangedProperties.Add("ConnectionMode");
            return properties;
        }

        [Theory]
        [InlineData("Telnet", "--telnet off", PRIRETIAStandardResponse.TelnetFailed)]
        [InlineData("SSH", "--ssh off", PRIRETIAStandardResponse.SSHFailed)]
        public void LoginTestReportsEachOutcomeAndSaveSwitchEnablesTheService(string mode, string serviceOff, string failed)
        {
            // The order matters. A wrong password gives InvalidCredentials, and the right password
            // still fails while the chosen service is off. saveSwitch with the mode marked changed
            // then succeeds, and the same login now succeeds, so the save turned the service on.
            using (var sw = new SwitchStandIn(serviceOff))
            {
                Assert.Equal(PRIRETIAStandardResponse.InvalidCredentials, RunAction(sw.Address, "loginTest", Sent(sw.Address, "wrong", mode)).Result);
                Assert.Equal(failed, RunAction(sw.Address, "loginTest", Sent(sw.Address, "friend", mode)).Result);
                Assert.Equal(PRIRETIAStandardResponse.Success, RunAction(sw.Address, "saveSwitch", Sent(sw.Address, "friend", mode, true)).Result);
                Assert.Equal(PRIRETIAStandardResponse.Success, RunAction(sw.Address, "loginTest", Sent(sw.Address, "friend", mode)).Result);
            }
        }
    
        [Fact]
        public void HttpAnswersMapToReturnCodesAndARefusedServiceNeedsManualConfiguration()
        {
            using (var sw = new SwitchStandIn("--locked"))
            {
                string a = sw.Address;
                // Item1 is the return code. A wrong password maps to UnauthorizedError, an unknown
                // port to NotFoundError, a schema body GetJson cannot convert to
                // DataConversionError, and a PUT the locked switch rejects to
                // MethodNotAllowedError.
                Assert.Equal(ReturnCodes.Codes.Success, RestClient.Request("GET", a, "/api/schema", "manager", "friend", null, 5000).Item1);
                Assert.Equal(ReturnCodes.Codes.UnauthorizedError, RestClient.Request("GET", a, "/api/schema", "manager", "wrong", null, 5000).Item1);
                Assert.Equal(ReturnCodes.Codes.NotFoundError, RestClient.GetJson(a, "/api/interface/port9.9.9", "manager", "friend", 5000).Item1);
                Assert.Equal(ReturnCodes.Codes.DataConversionError, RestClient.GetJson(a, "/api/schema", "manager", "friend", 5000).Item1);
                Assert.Equal(ReturnCodes.Codes.MethodNotAllowedError, RestClient.Request("PUT", a, "/api/service/telnet", "manager", "friend", "{\"enabled\":1}", 5000).Item1);

                // When the switch refuses to enable the service, saveSwitch reports
                // ManualConfigRequired with the reason in Details, not a plain failure.
                PRIRETIASwitchAction refused = RunAction(a, "saveSwitch", Sent(a, "friend", "Telnet", true));
                Assert.Equal(PRIRETIAStandardResponse.ManualConfigRequired, refused.Result);
                Assert.Equal("the switch refused to enable telnet", refused.Details);
            }
            // An address with nothing listening gives NetworkingError at the HTTP level and
            // ConnectionFailed for a login test.
            string nowhere = Host.NewAddress();
            Assert.Equal(ReturnCodes.Codes.NetworkingError, RestClient.Request("GET", nowhere, "/api/schema", "manager", "friend", null, 5000).Item1);
            Assert.Equal(PRIRETIAStandardResponse.ConnectionFailed, RunAction(nowhere, "loginTest", Sent(nowhere, "friend", "Telnet")).Result);
        }

        /// <summary>The side panel's actions, as PRIRETIAPortSettingsCommon queues them.</summary>
        [Fact]
        public void SidePanelLoadsAPortAndChangesItOnlyForAnAllowedRole()
        {
            // Checking the folder first makes a missing event log fail here, not later at the log
            // text assertions.
            Assert.NotNull(Host.EventLogFolder.Value);
            var definition = new PRIRETIADefinition();
            definition.Init();
            // The first background plugin is started so that its log entries appear. The finally
            // block closes it and the definition even if an assertion fails.
            var eventServer = definition.BackgroundPlugins[0];
            eventServer.Init();
            try
            {
                using (var sw = new SwitchStandIn("--mac port1.0.3=cc:00:00:00:00:03"))
                {
                    string a = sw.Address;
                    Host.AddSwitch("Panel", a, "ROLE-OPS-2");
                    // loadPort is sent no properties and returns the port's current settings as
                    // string values keyed by setting name.
                    Dictionary<string, string> loaded = RunAction(a, "loadPort", null, "port1.0.3", "sidepanelLoad").SwitchPortProperties.PortProperties;
                    Assert.Equal(new[] { "true", "true", "true", "4200", "15400", "false" },
                        new[] { "SwitchCompatible", "PortEnabled", "PoEEnabled", "PowerCurrentDraw", "PowerAllocation", "PortSecurity" }.Select(k => loaded[k]));

                    // A save names each key it changes in ChangedProperties. The port settings are
                    // then wrapped in switch properties keyed by port name.
                    var port = new PRIRETIASwitchPortProperties(a, "port1.0.3");
                    port.PortProperties["PortEnabled"] = "false";
                    port.PortProperties["PoEEnabled"] = "false";
                    port.ChangedProperties.AddRange(new[] { "PortEnabled", "PoEEnabled" });
                    var change = new PRIRETIASwitchProperties(a);
                    change.AddPortToPortPropertiesTable("port1.0.3", port);

                    // A role other than the switch's gets AccessDenied. Re-reading the port shows
                    // PoE unchanged, and the denial is logged with the user name and address.
                    Host.SignIn("guard", "ROLE-OTHER");
                    Assert.Equal(PRIRETIAStandardResponse.AccessDenied, RunAction(a, "savePort", change, "port1.0.3", "sidepanelSave").Result);
                    Assert.Equal("true", RunAction(a, "loadPort", null, "port1.0.3").SwitchPortProperties.PortProperties["PoEEnabled"]);
                    Assert.Contains("guard access denied to " + a, Host.EventLogText());

                    // With the switch's role, the save succeeds and returns the new values. The
                    // log line names the user, the port and each changed key=value in the order
                    // they were listed.
                    Host.SignIn("olga", "ROLE-OPS-2");
                    PRIRETIASwitchAction saved = RunAction(a, "savePort", change, "port1.0.3", "sidepanelSave");
                    Assert.Equal(PRIRETIAStandardResponse.Success, saved.Result);
                    Assert.Equal("false", saved.SwitchPortProperties.PortProperties["PortEnabled"]);
                    Assert.Equal("false", saved.SwitchPortProperties.PortProperties["PoEEnabled"]);
                    Assert.Contains("olga initiated on " + a + ": port port1.0.3 PortEnabled=false, PoEEnabled=false", Host.EventLogText());
                }
            }
            finally
            {
                eventServer.Close();
                definition.Close();
            }
        }
    }
}
