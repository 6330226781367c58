/*
 * Unit tests pin down rules of the shared helpers: password storage, role name/id mapping and
 * per-switch access by the signed-in role, numeric port ordering, text table parsing, telnet
 * paging, property deep copies and schema compatibility checks. Each test builds its own input
 * from Host helpers or literal strings and asserts on returned values, so the tests share no
 * fields. The access test depends on Host.AddRole and Host.AddSwitch registering the role and
 * switches before CheckSwitchAccess is called.
 */
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Serialization;
using CliInterface;
using PRIRETIA.SwitchInterface;
using ZenroNia;
using Xunit;

namespace PRIRETIA.Tests
{
    public class RulesTests
    {
        [Fact]
        public void StoredPasswordsRoundTripAndUnreadableOnesComeBackEmpty()
        {
            // The stored form carries a version prefix, and decryption must return the exact text,
            // including non-ASCII letters. A prefixed value whose body is not valid base64 gives
            // an empty string instead of throwing.
            string stored = Utilities.EncryptPassword("pässwörd 1");
            Assert.StartsWith("ver0:", stored);
            Assert.Equal("pässwörd 1", Utilities.DecryptPassword(stored));
            Assert.Equal("", Utilities.DecryptPassword("ver0:not base64!"));
        }

        [Fact]
        public void RolesMapBetweenNameAndIdAndDecideSwitchAccess()
        {
            Host.AddRole("Technicians", "ROLE-TECH");
            Assert.Equal("ROLE-TECH", Utilities.RoleNameToId("Technicians"));
            Assert.Equal("Technicians", Utilities.RoleIdToName("ROLE-TECH"));
            // An empty role name maps to the Everybody id. A name or id with no registered role
            // maps to Nobody, so a deleted role locks a switch instead of opening it.
            Assert.Equal("Everybody", Utilities.RoleNameToId(""));
            Assert.Equal("Nobody", Utilities.RoleNameToId("Deleted role"));
            Assert.Equal("Nobody", Utilities.RoleIdToName("ROLE-DELETED"));

            // Three switches cover each access rule: one tied to a role, one added without a role
            // argument, and one assigned Nobody. Item1 of the returned tuple is the allow flag.
            Host.AddSwitch("Restricted", "127.0.0.210", "ROLE-TECH");
            Host.AddSwitch("Open", "127.0.0.211");
            Host.AddSwitch("Closed", "127.0.0.212", "Nobody");
            // The sign-in passes the role id in lower case, yet access to the switch bound to
            // ROLE-TECH is granted.
            Host.SignIn("tina", "role-tech");
            Assert.True(Utilities.CheckSwitchAccess("127.0.0.210").Item1);
            // Signing in without a role is denied the role-bound switch and the Nobody switch, but
            // still reaches the switch added without a role.
            Host.SignIn("guest");
            Assert.False(Utilities.CheckSwitchAccess("127.0.0.210").Item1);
            Assert.False(Utilities.CheckSwitchAccess("127.0.0.212").Item1);
            Assert.True(Utilities.CheckSwitchAccess("127.0.0.211").Item1);
        }

        [Fact]
        public void PortListsSortByNumberNotText()
        {
            // Text ordering would put port10 before port2 and port1.0.10 before port1.0.9.
            // Comparing each numeric group as a number gives the expected order, and a shorter
            // name sorts before its own extension, so A1 comes before A1.2.
            var ports = new List<string> { "port10.0.1", "port1.0.10", "port2.0.1", "port1.0.9", "A1.2", "A1" };
            Utilities.SortPortList(ref ports);
            Assert.Equal(new[] { "A1", "A1.2", "port1.0.9", "port1.0.10", "port2.0.1", "port10.0.1" }, ports);

            var switchPorts = new List<string> { "port1.0.10", "port1.0.9", "port2.0.1" };
            // The switch-side comparer orders ports the same way. A name outside the port pattern,
            // such as sa1, compares equal to a port instead of sorting before or after it.
            switchPorts.Sort(PRIRETIASwitchPortSorter.CompareTwoPorts);
            Assert.Equal(new[] { "port1.0.9", "port1.0.10", "port2.0.1" }, switchPorts);
            Assert.Equal(0, PRIRETIASwitchPortSorter.CompareTwoPorts("sa1", "port1.0.1"));
        }

        [Fact]
        public void TableParserReadsColumnsBetweenSeparatorsAndKeyValueRows()
        {
            string[] fields = { "VLAN", "Port", "MAC Address", "Type" };
            string header = "VLAN  Port            MAC Address        Type\r\n";
            // The dashed line separates the header from the rows, and a second dashed line ends
            // the table, so the port9.9.9 row after it is never read and Find returns null. A row
            // cut short after Port gets empty strings for its missing columns.
            string dashes = new string('-', 46) + "\r\n";
            string data = "switch#show mac\r\n" + header + dashes
                + "1     port1.0.3       0011.2233.4455     dynamic\r\n"
                + "1     port1.0.4\r\n" + dashes
                + "9     port9.9.9       ffff.ffff.ffff     static\r\n";

            var parser = new TableParser();
            Assert.True(parser.Parse(fields, data, true));
            Assert.Equal(2, parser.Table.Count);
            Assert.Equal("0011.2233.4455", parser.Find("Port", "port1.0.3")["MAC Address"]);
            Assert.Equal(new[] { "1", "port1.0.4", "", "" }, new[] { parser.Table[1]["VLAN"], parser.Table[1]["Port"], parser.Table[1]["MAC Address"], parser.Table[1]["Type"] });
            Assert.Null(parser.Find("Port", "port9.9.9"));

            // With separators the header must be followed by the dashed line.
            Assert.False(parser.Parse(fields, header + "1     port1.0.3       0011.2233.4455     dynamic\r\n", true));
            // The same text without a dashed line parses when the flag is false, so the separator
            // is only required when the flag is true.
            Assert.True(parser.Parse(fields, header + "1     port1.0.3       0011.2233.4455     dynamic\r\n", false));

            // A value that holds the separator is kept whole.
            Assert.True(parser.ParseRows("Uptime : 12:30:05\r\nMAC : 00:11:22:33:44:55\r\n", ':'));
            Assert.Equal("12:30:05", parser.Table[0]["Uptime"]);
        }

        [Fact]
        public async Task TelnetReadTurnsThePageWhenTheMorePromptArrivesAlone()
        {
            // Port 0 lets the operating system pick a free port, which is read back from
            // LocalEndpoint for the client.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Task server = Task.Run(() =>
            {
                using (TcpClient client = listener.AcceptTcpClient())
                {
                    NetworkStream stream = client.GetStream();
                    // The server sends the more prompt with no trailing newline and waits for a
                    // single space. Read must spot the prompt on its own, answer with a space,
                    // then keep reading until the switch# prompt meets the "#$" terminator,
                    // returning 0.
                    stream.Write(Encoding.ASCII.GetBytes("--More--"), 0, 8);
                    Assert.Equal(' ', stream.ReadByte());
                    byte[] rest = Encoding.ASCII.GetBytes("\r\nport1.0.9\r\nswitch#");
                    stream.Write(rest, 0, rest.Length);
                    // This final read holds the connection open until the client closes, so the
                    // server task ends only after Read has finished.
                    stream.ReadByte();
                }
            });
            var cli = new TelnetConnection("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port);
            Assert.Equal(0, cli.Read(out string text, "#$", 2000));
            Assert.Contains("port1.0.9", text);
            cli.Close();
            await server;
            listener.Stop();
        }

        [Fact]
        public void SwitchPropertiesCopyKeepsAPortAddedWithoutSettings()
        {
            // A port added without a settings object stores null. DeepCopy must keep that key with
            // its null value instead of dropping it or throwing.
            var properties = new PRIRETIASwitchProperties("switch");
            properties.AddPortToPortPropertiesTable("port1.0.1");
            Assert.Null(properties.DeepCopy().PortPropertiesTable["port1.0.1"]);
        }

        [Fact]
        public void SchemaCompatibilityReadsBothLayoutsAndNeedsEveryRequiredPath()
        {
            // The namespace comes from the XmlRoot attribute of the MODULE type, so the test XML
            // matches what the serializer expects.
            string ns = typeof(ValviLia.MODULE).GetCustomAttribute<XmlRootAttribute>().Namespace;
            string nodes = "<NODE name=\"api\"><NODE name=\"interface\"><NODE name=\"*\"><NODE name=\"enabled\"/></NODE></NODE>"
                + "<NODE name=\"service\"><NODE name=\"*\"><NODE name=\"enabled\"/></NODE></NODE></NODE>";
            var required = PRIRETIASwitchInterface.RequiredPaths;

            // Two layouts are accepted: the namespace declared on the MODULE root, or declared on
            // the first NODE under an unqualified root.
            Assert.True(ValviLia.API.CheckCompatibility("<MODULE xmlns=\"" + ns + "\">" + nodes + "</MODULE>", required, new Dictionary<string, bool>()));
            Assert.True(ValviLia.API.CheckCompatibility("<MODULE>" + nodes.Replace("<NODE name=\"api\">", "<NODE xmlns=\"" + ns + "\" name=\"api\">") + "</MODULE>", required, new Dictionary<string, bool>()));
            // Optional paths count as present when the switch supports them, whether required or not.
            var optional = new Dictionary<string, bool> { { "/api/service", false }, { "/api/other", false } };
            Assert.False(ValviLia.API.CheckCompatibility("<MODULE xmlns=\"" + ns + "\">" + nodes.Replace("service", "other") + "</MODULE>", required, optional));
            Assert.Equal(new[] { false, true }, new[] { optional["/api/service"], optional["/api/other"] });
            // Input that is not XML returns false instead of throwing.
            Assert.False(ValviLia.API.CheckCompatibility("not xml", required, new Dictionary<string, bool>()));
        }
    }
}
