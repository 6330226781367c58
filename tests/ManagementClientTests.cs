/*
 * Drives the switch settings page the way the Management Client would. xUnit builds a new instance
 * for each test, so each test gets a fresh definition initialised in the Administration
 * environment with admin signed in, plus the first item node's manager and its detail control
 * shown on a visible form. Tests create a switch with CreateItem, fill the boxes they find by
 * control name and call ValidateAndSaveUserControl. They then check the stored items and the
 * cameras' associated properties in the in-memory configuration. Port queries talk to a
 * SwitchStandIn process and wait by pumping the message loop.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using PRIRETIA.Admin;
using VideoOS.Platform;
using VideoOS.Platform.Admin;
using Xunit;

namespace PRIRETIA.Tests
{
    /// <summary>The switch settings as the Management Client shows them: definition, item manager, user control.</summary>
    public class ManagementClientTests : IDisposable
    {
        readonly PRIRETIADefinition definition = new PRIRETIADefinition();
        readonly ItemManager manager;
        readonly Form form = new Form();
        readonly Control control;

        public ManagementClientTests()
        {
            EnvironmentManager.Instance.EnvironmentType = EnvironmentType.Administration;
            Host.SignIn("admin");
            definition.Init();
            manager = definition.ItemNodes[0].ItemManager;
            control = manager.GenerateDetailUserControl();
            form.Controls.Add(control);
            form.Show();
        }

        public void Dispose()
        {
            manager.ReleaseUserControl();
            form.Dispose();
            definition.Close();
        }

        /// <summary>
        /// Searches all descendants. Single throws when the name is missing or appears twice, so a
        /// renamed or duplicated control fails the test at once.
        /// </summary>
        T Find<T>(string name) where T : Control => (T)control.Controls.Find(name, true).Single();

        Item AddSwitch(string name, string address, string password = "friend")
        {
            // CreateItem comes first because, as the later check shows, it resets the control to
            // empty settings. The save then stores whatever the boxes hold.
            Item item = manager.CreateItem(null, new FQID(EnvironmentManager.Instance.MasterSite.ServerId, Guid.NewGuid(), definition.ItemNodes[0].Kind));
            Find<TextBox>("textBoxSwitchName").Text = name;
            Find<TextBox>("textBoxIPAddress").Text = address;
            Find<TextBox>("textBoxUsername").Text = "manager";
            Find<TextBox>("textBoxPassword").Text = password;
            manager.ValidateAndSaveUserControl();
            return item;
        }

        /// <summary>
        /// Looks only at direct children named DynamicPort_ and orders them by Top, so the result
        /// lists ports as they appear from top to bottom.
        /// </summary>
        string[] PortsShown() => control.Controls.Cast<Control>().Where(c => c.Name.StartsWith("DynamicPort_")).OrderBy(c => c.Top).Select(c => c.Text).ToArray();

        void QueryPorts()
        {
            Find<Button>("RefreshButton").PerformClick();
            // The query counts as finished when the button reads Refresh Table again or the error
            // label is visible. Tests then check which of the two happened.
            Host.PumpUntil(() => Find<Button>("RefreshButton").Text == "Refresh Table" || Find<Label>("ErrorMessageLabel").Visible);
        }

        static void Assign(Item camera, string switchName, string port)
        {
            // Keyed by the tab plug-in's id, which is the same key Assignment reads, so both work
            // on one stored set per camera.
            var assigned = Configuration.Instance.GetAssociatedProperties(camera, PRIRETIADefinition.PRIRETIATabPluginId);
            assigned.Properties["SwitchName"] = switchName;
            assigned.Properties["SwitchPort"] = port;
            Configuration.Instance.SaveAssociatedProperties(assigned);
        }

        static string[] Assignment(Item camera)
        {
            var properties = Configuration.Instance.GetAssociatedProperties(camera, PRIRETIADefinition.PRIRETIATabPluginId).Properties;
            // A missing key gives null, which keeps "never assigned" apart from a cleared
            // assignment, stored as empty strings.
            return new[] { properties.TryGetValue("SwitchName", out string name) ? name : null, properties.TryGetValue("SwitchPort", out string port) ? port : null };
        }

        [Fact]
        public void SwitchSettingsAreSavedWithAnEncryptedPasswordAndShownAgain()
        {
            Host.AddRole("Operators", "ROLE-OPS-1");
            bool unsaved = false;
            manager.UserChanged += (s, e) => unsaved = true;
            Item camera = Host.AddCamera("Entrance", "cc:00:00:00:00:01");
            // The camera is assigned before the switch exists, so the rename check below covers
            // assignments made without a port query.
            Assign(camera, "Core", "port1.0.1");

            Item item = AddSwitch("Core", "127.0.0.200", "s3cret");
            Find<RadioButton>("UseSSHButton").Checked = true;
            Find<ComboBox>("AllowedRoleComboBox").Text = "Operators";
            // Changing a control must raise UserChanged before anything is saved.
            Assert.True(unsaved);
            manager.ValidateAndSaveUserControl();

            Item stored = manager.GetItems().Single(i => i.FQID.Equals(item.FQID));
            Assert.Equal("Core", stored.Name);
            Assert.Equal("127.0.0.200", stored.Properties["IPAddress"]);
            Assert.StartsWith("ver0:", stored.Properties["Password"]);
            Assert.Equal("s3cret", Utilities.DecryptPassword(stored.Properties["Password"]));
            Assert.Equal("SSH", stored.Properties["ConnectionMode"]);
            Assert.Equal("ROLE-OPS-1", stored.Properties["AllowedRole"]);

            manager.ClearUserControl();
            // ClearUserControl must empty the password box as well, so no secret is left shown.
            Assert.Equal("", Find<TextBox>("textBoxPassword").Text);
            manager.FillUserControl(stored);
            Assert.Equal(new[] { "Core", "127.0.0.200", "manager", "s3cret", "Operators" },
                new[] { "textBoxSwitchName", "textBoxIPAddress", "textBoxUsername", "textBoxPassword", "AllowedRoleComboBox" }.Select(n => control.Controls.Find(n, true).Single().Text));
            Assert.True(Find<RadioButton>("UseSSHButton").Checked);

            // A rename with no port query in this session still moves the switch's cameras.
            Find<TextBox>("textBoxSwitchName").Text = "Core North";
            manager.ValidateAndSaveUserControl();
            Assert.Equal(new[] { "Core North", "port1.0.1" }, Assignment(camera));

            // Add while a switch is shown starts from empty settings, not the shown switch's.
            Item added = manager.CreateItem(null, new FQID(EnvironmentManager.Instance.MasterSite.ServerId, Guid.NewGuid(), definition.ItemNodes[0].Kind));
            Assert.Equal(new[] { "", "", "", "Everybody" },
                new[] { "textBoxIPAddress", "textBoxUsername", "textBoxPassword", "AllowedRoleComboBox" }.Select(n => control.Controls.Find(n, true).Single().Text));
            Assert.True(Find<RadioButton>("UseTelnetButton").Checked);
            manager.DeleteItem(added);

            manager.DeleteItem(stored);
            Assert.DoesNotContain(manager.GetItems(), i => i.FQID.Equals(item.FQID));
        }

        [Theory]
        [InlineData("Telnet")]
        [InlineData("SSH")]
        public void QueryPortsListsEveryPortWithConfiguredAndDiscoveredCameras(string mode)
        {
            // mode.Length is 6 for Telnet and 3 for SSH, so each run puts a distinct MAC on
            // port1.0.4: aa:00:00:00:06:04 or aa:00:00:00:03:04.
            using (var sw = new SwitchStandIn("--ports 12 --mac port1.0.4=aa:00:00:00:0" + mode.Length + ":04"))
            {
                Item configured = Host.AddCamera("Configured " + mode, "aa:00:00:00:00:99");
                // The same MAC written in upper case with hyphens, so the check also covers MAC
                // notation that differs from the switch's.
                Host.AddCamera("Discovered " + mode, "AA-00-00-00-0" + mode.Length + "-04");
                // This camera's MAC is not on the switch, so it can show on port1.0.2 only through
                // the saved assignment.
                Assign(configured, "Ports " + mode, "port1.0.2");

                AddSwitch("Ports " + mode, sw.Address);
                (mode == "SSH" ? Find<RadioButton>("UseSSHButton") : Find<RadioButton>("UseTelnetButton")).Checked = true;
                manager.ValidateAndSaveUserControl();
                QueryPorts();

                // The --ports 12 option gives twelve rows, port1.0.1 to port1.0.12, listed top to
                // bottom.
                Assert.Equal(Enumerable.Range(1, 12).Select(n => "port1.0." + n), PortsShown());
                Assert.Equal("Configured " + mode, Find<ComboBox>("DynamicCamera_port1.0.2").Text);
                Assert.Contains("Discovered " + mode, Find<ComboBox>("DynamicCamera_port1.0.4").Items.Cast<string>());
                // The button is enabled because at least one discovered camera can be placed.
                Assert.True(Find<Button>("AssignCamerasButton").Enabled);
            }
        }

        [Fact]
        public void QueryPortsOnAnIncompatibleSwitchShowsTheMessage()
        {
            using (var sw = new SwitchStandIn("--incompatible"))
            {
                AddSwitch("Old", sw.Address);
                QueryPorts();
                Assert.Equal("The selected switch is not compatible with this plug-in.", Find<Label>("ErrorMessageLabel").Text);
                // When the switch is incompatible, no port rows are built at all.
                Assert.Empty(PortsShown());
            }
        }

        [Fact]
        public void AssignedCamerasAreSavedRenamedAndCleared()
        {
            // With no --ports option the switch reports eight ports, which is the count the waits
            // below look for.
            using (var sw = new SwitchStandIn("--mac port1.0.3=bb:00:00:00:00:03 --mac port1.0.5=bb:00:00:00:00:05"))
            {
                Item lobby = Host.AddCamera("Lobby", "bb:00:00:00:00:03");
                Item gate = Host.AddCamera("Gate", "bb:00:00:00:00:05");
                AddSwitch("Yard", sw.Address);
                QueryPorts();

                // A dropdown choice, saved.
                Find<ComboBox>("DynamicCamera_port1.0.3").SelectedItem = "Lobby";
                manager.ValidateAndSaveUserControl();
                Assert.Equal(new[] { "Yard", "port1.0.3" }, Assignment(lobby));
                Assert.Null(Assignment(gate)[0]);
                // The port rows are not back at once after a save, so the test pumps until all
                // eight are shown before it uses them.
                Host.PumpUntil(() => PortsShown().Length == 8);

                // Auto-assign places the other discovered camera.
                Find<Button>("AssignCamerasButton").PerformClick();
                // Lobby is already on port1.0.3, so Gate, on port1.0.5, is the only discovered
                // camera left for auto-assign.
                Assert.Equal("Gate", Find<ComboBox>("DynamicCamera_port1.0.5").Text);
                manager.ValidateAndSaveUserControl();
                Assert.Equal(new[] { "Yard", "port1.0.5" }, Assignment(gate));
                Host.PumpUntil(() => PortsShown().Length == 8);

                // Renaming the switch moves its cameras to the new name.
                Find<TextBox>("textBoxSwitchName").Text = "Yard East";
                manager.ValidateAndSaveUserControl();
                Assert.Equal(new[] { "Yard East", "port1.0.3" }, Assignment(lobby));
                Assert.Equal(new[] { "Yard East", "port1.0.5" }, Assignment(gate));
                Host.PumpUntil(() => PortsShown().Length == 8);

                // Clear, saved, detaches every camera.
                Find<Button>("ClearButton").PerformClick();
                manager.ValidateAndSaveUserControl();
                // A cleared assignment is stored as empty strings, not removed, so Assignment
                // returns "" here instead of null.
                Assert.Equal(new[] { "", "" }, Assignment(lobby));
                Assert.Equal(new[] { "", "" }, Assignment(gate));
            }
        }

        [Fact]
        public void OpenInBrowserIsOfferedForAValidAddressAndStartsIt()
        {
            // Three parts only, so this is not a valid address and the button stays disabled.
            Find<TextBox>("textBoxIPAddress").Text = "10.0.0";
            Assert.False(Find<Button>("LaunchBrowserButton").Enabled);
            Find<TextBox>("textBoxIPAddress").Text = " 127.0.0.201 ";
            // Surrounding spaces are trimmed from the box text itself, not just ignored when it is
            // checked.
            Assert.Equal("127.0.0.201", Find<TextBox>("textBoxIPAddress").Text);
            Assert.True(Find<Button>("LaunchBrowserButton").Enabled);
            // Mono cannot shell-execute a URL (it reports the file as missing); reaching that call is what runs here.
            Assert.Throws<System.ComponentModel.Win32Exception>(() => Find<Button>("LaunchBrowserButton").PerformClick());
        }
    }
}
