using System.Collections.Generic;
using System.Threading;
using PRIRETIA.SwitchInterface;
using Xunit;

namespace PRIRETIA.Tests
{
    public class SwitchBackEndTests
    {
        /// <summary>Queues one action as its caller does and waits for the callback.</summary>
        internal static PRIRETIASwitchAction RunAction(string address, string action, PRIRETIASwitchProperties properties = null, string port = null, string tag = "test")
        {
            PRIRETIASwitchAction result = null;
            var done = new ManualResetEvent(false);
            int id = PRIRETIASwitchInterface.Instance.QueueSwitchAction(new object(), tag, address, port, action, (owner, a) => { result = a; done.Set(); }, properties, 10000);
            Assert.True(done.WaitOne(60000), action + " did not answer");
            Assert.Equal(id, result.RequestId);
            return result;
        }

        /// <summary>The properties LoginTestButton_Click and ConfigureSwitchConnectionMode send.</summary>
        static PRIRETIASwitchProperties Sent(string address, string password, string mode, bool modeChanged = false)
        {
            var properties = new PRIRETIASwitchProperties(address);
            properties.SwitchProperties.Clear();
            properties.SwitchProperties.Add("Username", "manager");
            properties.SwitchProperties.Add("Password", password);
            properties.SwitchProperties.Add("ConnectionMode", mode);
            if (modeChanged) properties.ChangedProperties.Add("ConnectionMode");
            return properties;
        }

        [Theory]
        [InlineData("Telnet", "--telnet off", PRIRETIAStandardResponse.TelnetFailed)]
        [InlineData("SSH", "--ssh off", PRIRETIAStandardResponse.SSHFailed)]
        public void LoginTestReportsEachOutcomeAndSaveSwitchEnablesTheService(string mode, string serviceOff, string failed)
        {
            using (var sw = new SwitchStandIn(serviceOff))
            {
                Assert.Equal(PRIRETIAStandardResponse.InvalidCredentials, RunAction(sw.Address, "loginTest", Sent(sw.Address, "wrong", mode)).Result);
                Assert.Equal(failed, RunAction(sw.Address, "loginTest", Sent(sw.Address, "friend", mode)).Result);
                Assert.Equal(PRIRETIAStandardResponse.Success, RunAction(sw.Address, "saveSwitch", Sent(sw.Address, "friend", mode, true)).Result);
                Assert.Equal(PRIRETIAStandardResponse.Success, RunAction(sw.Address, "loginTest", Sent(sw.Address, "friend", mode)).Result);
            }
        }
    }
}
