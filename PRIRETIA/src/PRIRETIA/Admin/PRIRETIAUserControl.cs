/*
 * Provides the administration panel for one switch item: it loads and saves the connection
 * settings, tests the login and maps the switch's ports to cameras. FillContent loads an item and
 * UpdateItem saves it, with the original* fields as the saved baseline that
 * SwitchParametersChanged compares against. Port work runs in the background: FindPorts queues a
 * request, SwitchActionCallback and DoSwitchActionCallback take the reply, and MakePortTable
 * builds one dropdown and one label per port. Port choices live in selectedPoePorts and are
 * compared with originalPoePorts. Camera assignments are stored as SwitchName/SwitchPort
 * associated properties on each camera, not on the switch item.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using VideoOS.Platform;
using VideoOS.Platform.Admin;
using PRIRETIA.SwitchInterface;

namespace PRIRETIA.Admin
{
    //! User control for the plugin.
    public partial class PRIRETIAUserControl : UserControl
    {
        /// <summary>
        /// Raised whenever an edit or a port-table change may need saving, so the hosting admin
        /// code can offer to save.
        /// </summary>
        internal event EventHandler ConfigurationChangedByUser;

        /// <summary>
        /// Leaf camera items, loaded by FindPorts or RenameSwitchForAllCameras; null until one of
        /// them runs.
        /// </summary>
        private List<Item> allCameras;
        /// <summary>
        /// Port name to camera name as stored in configuration when the table was built; "" marks a
        /// port with no camera.
        /// </summary>
        private Dictionary<string, string> originalPoePorts;
        /// <summary>
        /// Working copy of originalPoePorts that holds the user's current dropdown choices;
        /// UpdateItem writes the difference between the two.
        /// </summary>
        private Dictionary<string, string> selectedPoePorts;
        /// <summary>
        /// Port name to the cameras whose MacAddress the switch reported on that port; a camera can
        /// appear under several ports.
        /// </summary>
        private Dictionary<string, List<string>> discoveredCameras;
        private bool portTableDisplayed;
        /// <summary>
        /// Static, so it is shared by every instance; it holds the port label colour captured the
        /// first time EvalPortTableChanges runs.
        /// </summary>
        private static Color originalColor = Color.Empty;
        /// <summary>
        /// Address the current table was loaded from; OnUserChange compares it to the edited
        /// address to decide whether the table is stale.
        /// </summary>
        private string portTableSwitchAddress = "";
        private string originalSwitchName;
        private string originalSwitchAddress;
        private string originalUsername;
        private string originalPassword;
        private string originalConnectionMode;
        private string originalAllowedRole;
        /// <summary>
        /// Ids of the outstanding port query and login test; the callbacks ignore any reply whose
        /// id differs, and -1 makes every late reply stale.
        /// </summary>
        private int requestId = -1;
        private int loginRequestId = -1;
        /// <summary>
        /// Set while code itself changes a dropdown's text, so CameraIndexChanged does not treat
        /// that change as a user selection.
        /// </summary>
        private bool internalChange = false;
        /// <summary>
        /// Created by StartPortTableBusyTimer and set to null by StopPortTableBusyTimer; the tick
        /// handler stops animating once it is null.
        /// </summary>
        private Timer portTableBusyTimer = null;
        private int portTableBusyProgress = 0;

        public PRIRETIAUserControl()
        {
            InitializeComponent();
            // The null-conditional leaves the label as just "v" when the assembly has no version.
            VersionLabel.Text = "v" + System.Reflection.Assembly.GetExecutingAssembly().GetName().Version?.ToString();
        }

        // the user-displayed name of the switch

        internal string DisplayName
        {
            get
            {
                // Returned untrimmed; UpdateItem trims it when it stores it as the item name.
                return textBoxSwitchName.Text;
            }
            set
            {
                textBoxSwitchName.Text = value;
            }
        }

        // IP address of the current switch

        internal string IPAddress
        {
            get
            {
                return textBoxIPAddress.Text;
            }
            set
            {
                textBoxIPAddress.Text = value;
            }
        }

        // admin username for current switch

        internal string Username
        {
            get
            {
                return textBoxUsername.Text;
            }
            set
            {
                textBoxUsername.Text = value;
            }
        }

        // admin password for current switch

        internal string Password
        {
            get
            {
                return textBoxPassword.Text;
            }
            set
            {
                textBoxPassword.Text = value;
            }
        }

        // Connection mode for current switch

        internal string ConnectionMode
        {
            get
            {
                // "Unknown" is returned only when neither radio button is checked.
                if (UseSSHButton.Checked)
                    return "SSH";
                if (UseTelnetButton.Checked)
                    return "Telnet";
                return "Unknown";
            }
            set
            {
                // Any value other than "SSH", including null or "Unknown", selects Telnet.
                if (value == "SSH")
                    UseSSHButton.Checked = true;
                else
                    UseTelnetButton.Checked = true;
            }
        }

        //! Role required to access switch in smart client, if any

        internal string AllowedRole
        {
            get
            {
                //! Name of the Role required to access this switch via the smart client.  Empty string = unrestricted.
                return AllowedRoleComboBox.Text;
            }
            set
            {
                // Null, empty and "Everybody" all mean unrestricted and show as "Everybody".
                if ((value == null) || (value == "") || (value == "Everybody"))
                {
                    AllowedRoleComboBox.Text = "Everybody";
                    return;
                }

                // A name is kept only if it is both a combo box item and a current role, so
                // MakeRoleMenu must have filled the items first; a role deleted since it was saved
                // falls through to "Nobody".
                Dictionary<string, VideoOS.Platform.ConfigurationItems.Role> roles = Utilities.GetRoles();

                foreach (var roleName in AllowedRoleComboBox.Items)
                {
                    if ((value == (string)roleName) && roles.ContainsKey((string)roleName))
                    {
                        AllowedRoleComboBox.Text = (string)roleName;
                        return;
                    }
                }
                AllowedRoleComboBox.Text = "Nobody";
            }
        }

        //! Handler for changes to switch parameters

        internal void OnUserChange(object sender, EventArgs e)
        {
            // Any edit makes a running login test meaningless, so it is cancelled and its id
            // reset, which also drops a reply already on its way.
            PRIRETIASwitchInterface.Instance.CancelQueuedRequests(-1, "userControlLoginTest");
            loginRequestId = -1;
            LoginTestResult.Text = "";
            LoginTestButton.Enabled = true;

            // Writing the trimmed text back raises TextChanged again only when spaces were
            // removed; the second pass has nothing to trim, so the handler settles.
            textBoxIPAddress.Text = textBoxIPAddress.Text.Trim();
            if (portTableSwitchAddress != textBoxIPAddress.Text)
            {
                // The table was loaded from another address, so its ports and assignments no
                // longer apply.
                ClearPortTable();
            }

            // The browser button is usable only while the address parses as a valid IP.
            LaunchBrowserButton.Enabled = Utilities.IsValidIP(IPAddress);
            ConfigurationChangedByUser?.Invoke(this, new EventArgs());
        }

        //! Fill the AllowedRoleComboBox with recognized user roles

        internal void MakeRoleMenu()
        {
            Dictionary<string, VideoOS.Platform.ConfigurationItems.Role> roles = Utilities.GetRoles();

            AllowedRoleComboBox.Items.Clear();
            AllowedRoleComboBox.Items.Add("Everybody");
            AllowedRoleComboBox.Items.Add("Nobody");

            foreach (KeyValuePair<string, VideoOS.Platform.ConfigurationItems.Role> kvp in roles)
            {
                AllowedRoleComboBox.Items.Add(kvp.Key);
            }
        }

        //! Initialize the user controls based on the item provided

        internal void FillContent(VideoOS.Platform.Item item)
        {
            // Setting the text boxes here raises OnUserChange through their TextChanged handlers,
            // each time firing ConfigurationChangedByUser.
            textBoxSwitchName.Text = item.Name;
            originalSwitchName = item.Name;
            // Defaults used when the item lacks a property; setting them before the reads below
            // makes a missing property count as unchanged.
            originalSwitchAddress = "";
            originalUsername = "";
            originalPassword = "";
            originalConnectionMode = "Telnet";
            originalAllowedRole = "";

            // Must run before AllowedRole is set, because the setter checks its value against the
            // combo box items.
            MakeRoleMenu();

            if (item.Properties.ContainsKey("IPAddress"))
            {
                IPAddress = item.Properties["IPAddress"];
                originalSwitchAddress = IPAddress;
            }

            if (item.Properties.ContainsKey("Username"))
            {
                Username = item.Properties["Username"];
                originalUsername = Username;
            }

            if (item.Properties.ContainsKey("Password"))
            {
                // Stored encrypted and shown decrypted; originalPassword keeps the plain text so
                // SwitchParametersChanged compares like with like.
                Password = Utilities.DecryptPassword(item.Properties["Password"]);
                originalPassword = Password;
            }

            if (item.Properties.ContainsKey("ConnectionMode"))
            {
                ConnectionMode = item.Properties["ConnectionMode"];
                originalConnectionMode = ConnectionMode;
            }

            if (item.Properties.ContainsKey("AllowedRole"))
            {
                // The item stores a role id; it is turned into a name for display, and the setter
                // may turn it into "Nobody" if that role no longer exists.
                AllowedRole = Utilities.RoleIdToName(item.Properties["AllowedRole"], null);
                originalAllowedRole = AllowedRole;
            }
            else
            {
                AllowedRole = "Everybody";
                originalAllowedRole = "Everybody";
            }

            LoginTestButton.Enabled = true;
            LoginTestResult.Text = "";

            // Any table from a previously shown item is removed; the user must query ports again.
            ClearPortTable();
        }

        //! Determine whether switch parameters have changed since last commit

        internal bool SwitchParametersChanged()
        {
            // DisplayName is not compared, so a rename alone does not block a port query in
            // RefreshButton_Click.
            return ((IPAddress != originalSwitchAddress) ||
                (Username != originalUsername) ||
                (Password != originalPassword) ||
                (ConnectionMode != originalConnectionMode) ||
                (AllowedRole != originalAllowedRole));
        }

        //! Determine whether switch parameters are missing or invalid

        internal bool SwitchParametersNull()
        {
            // True when the address is not a valid IP or the username or password is empty; used
            // to block queries and login tests.
            return ((Utilities.IsValidIP(textBoxIPAddress.Text) == false) || (textBoxUsername.Text == "") || (textBoxPassword.Text == ""));
        }

        //! Update a camera's configured switch and port

        internal void UpdateCamera(string cameraName, string switchName, string switchPort)
        {

            // allCameras is null until the first FindPorts or rename, in which case nothing is written.
            if (allCameras == null)
            {
                return;
            }

            // Only the first camera with a matching name is updated.
            foreach (Item camera in allCameras)
            {
                if (camera.Name == cameraName)
                {
                    // Camera assignments are stored as associated properties under the plugin's
                    // tab id, so each save affects one camera's record.
                    AssociatedProperties cameraProps = Configuration.Instance.GetAssociatedProperties(camera, PRIRETIADefinition.PRIRETIATabPluginId);
                    cameraProps.Properties["SwitchName"] = switchName;
                    cameraProps.Properties["SwitchPort"] = switchPort;
                    Configuration.Instance.SaveAssociatedProperties(cameraProps);
                    break;
                }
            }
        }

        //! Handle switch name changes in the port configuration, which is stored with the cameras

        internal void RenameSwitchForAllCameras(string oldSwitchName, string newSwitchName)
        {
            // Without a port query in this session the camera list is loaded here.
            if (allCameras == null)
            {
                allCameras = new List<Item>();
                Utilities.FindLeafNodes(Configuration.Instance.GetItemsByKind(Kind.Camera), ref allCameras);
            }

            // Cameras on the old name move to the new name. A camera already on the new name loses
            // its switch name when its stored port is selected for a different camera in the
            // current table.
            foreach (Item camera in allCameras)
            {
                AssociatedProperties cameraProps = Configuration.Instance.GetAssociatedProperties(camera, PRIRETIADefinition.PRIRETIATabPluginId);
                string assignedToSwitch;
                if (cameraProps.Properties.TryGetValue("SwitchName", out assignedToSwitch))
                {
                    if (assignedToSwitch == newSwitchName)
                    {
                        string cameraPort;
                        // selectedPoePorts is null until the first FindPorts; then no port is
                        // selected for another camera.
                        if (cameraProps.Properties.TryGetValue("SwitchPort", out cameraPort) && (selectedPoePorts != null) && selectedPoePorts.TryGetValue(cameraPort, out string assignedToCamera))
                        {
                            if ((assignedToCamera != "") && (assignedToCamera != camera.Name))
                            {
                                cameraProps.Properties["SwitchName"] = "";
                                Configuration.Instance.SaveAssociatedProperties(cameraProps);
                            }
                        }
                    }
                    else if (assignedToSwitch == oldSwitchName)
                    {
                        // Only SwitchName changes; the stored port number is kept.
                        cameraProps.Properties["SwitchName"] = newSwitchName;
                        Configuration.Instance.SaveAssociatedProperties(cameraProps);
                    }
                }
            }
        }

        //! Store user controls into EC configuration database

        internal void UpdateItem(Item item)
        {
            item.Name = DisplayName.Trim();
            item.Properties["IPAddress"] = IPAddress;
            item.Properties["Username"] = Username;
            // Encrypted before storing; FillContent decrypts it on load.
            item.Properties["Password"] = Utilities.EncryptPassword(Password);
            item.Properties["ConnectionMode"] = ConnectionMode;
            // The role name is stored as a role id.
            item.Properties["AllowedRole"] = Utilities.RoleNameToId(AllowedRole, null);

            if (portTableDisplayed)
            {
                // update config of changed entries

                Dictionary<string, string> originalCameras = new Dictionary<string, string>();
                // Reverse maps, camera name to port, built from the two port dictionaries and
                // skipping blank ports; Add throws if one camera name appears on two ports.
                Dictionary<string, string> selectedCameras = new Dictionary<string, string>();

                foreach (KeyValuePair<string, string> kvp in originalPoePorts)
                {
                    if (kvp.Value != "")
                    {
                        originalCameras.Add(kvp.Value, kvp.Key);
                    }
                }

                foreach (KeyValuePair<string, string> kvp in selectedPoePorts)
                {
                    if (kvp.Value != "")
                    {
                        selectedCameras.Add(kvp.Value, kvp.Key);
                    }
                }

                // invalidate unused selections

                foreach (KeyValuePair<string, string> kvp in originalCameras)
                {
                    // A camera that was assigned and still is gets its possibly new port; one no
                    // longer selected has both SwitchName and SwitchPort cleared. Example:
                    // original {1:"A"}, selected {2:"A"} writes A to port 2.
                    if (selectedCameras.TryGetValue(kvp.Key, out string selectedPort) == true)
                    {
                        UpdateCamera(kvp.Key, item.Name, selectedPort);
                    }
                    else
                    {
                        UpdateCamera(kvp.Key, "", "");
                    }
                }

                // initialize switch for new selections

                foreach (KeyValuePair<string, string> kvp in selectedCameras)
                {
                    // Cameras newly selected get this switch's name and their port; those already
                    // handled above are skipped.
                    if (originalCameras.ContainsKey(kvp.Key) == false)
                    {
                        UpdateCamera(kvp.Key, item.Name, kvp.Value);
                    }
                }
            }

            // Runs after the port updates, which already used the new name, so it only moves the
            // remaining cameras that still carry the old name.
            if (originalSwitchName != item.Name)
            {
                RenameSwitchForAllCameras(originalSwitchName, item.Name);
                originalSwitchName = item.Name;
            }

            // The current values become the new baseline, so SwitchParametersChanged returns false
            // right after a save.
            originalSwitchAddress = IPAddress;
            originalUsername = Username;
            originalPassword = Password;
            originalAllowedRole = AllowedRole;
            originalConnectionMode = ConnectionMode;
            LoginTestButton.Enabled = true;
            LoginTestResult.Text = "";

            if (portTableDisplayed)
            {
                // The table is rebuilt from the saved configuration so that original and selected
                // match again.
                FindPorts();
            }
        }

        //! Clear the content of all controls in the user controls

        internal void ClearContent()
        {
            // Clearing the table before the fields avoids a table that belonged to the previous
            // address.
            ClearPortTable();

            originalSwitchName = "";
            originalSwitchAddress = "";
            originalUsername = "";
            originalPassword = "";
            originalAllowedRole = "Everybody";
            originalConnectionMode = "Telnet";

            DisplayName = "";
            IPAddress = "";
            Username = "";
            Password = "";
            // Setting the fields raises OnUserChange and ConfigurationChangedByUser through their
            // handlers.
            AllowedRole = "Everybody";
            ConnectionMode = "Telnet";
        }

        //! Progress indicator for busy query port button

        private static void UpdatePortTableBusyTimer(object timer, EventArgs e)
        {
            // The handler is static; the control is recovered from the timer's Tag, which
            // StartPortTableBusyTimer sets.
            PRIRETIAUserControl uc = (timer as Timer).Tag as PRIRETIAUserControl;

            if (uc.portTableBusyTimer == null)
                return;

            // Progress cycles 0 to 4, giving one to five dots; at 200 ms per tick the cycle
            // repeats each second. Example: progress 3 shows "Loading ports ....".
            uc.portTableBusyProgress = (uc.portTableBusyProgress + 1) % 5;
            uc.RefreshButton.Text = "Loading ports ." + String.Concat(Enumerable.Repeat(".", uc.portTableBusyProgress));
        }

        //! Start the progress timer

        private void StartPortTableBusyTimer()
        {
            // A running timer is stopped and reused rather than replaced.
            if (portTableBusyTimer != null)
                portTableBusyTimer.Stop();
            else
                portTableBusyTimer = new Timer();

            portTableBusyProgress = 0;

            RefreshButton.Enabled = false;
            RefreshButton.Text = "Loading ports .";
            RefreshButton.TextAlign = ContentAlignment.MiddleLeft;
            // Left alignment with padding keeps the text start fixed while the dots grow.
            RefreshButton.Padding = new Padding(15, 0, 0, 0);

            portTableBusyTimer.Interval = 200;
            portTableBusyTimer.Tick += new EventHandler(UpdatePortTableBusyTimer);
            portTableBusyTimer.Tag = this;
            portTableBusyTimer.Start();
        }

        //! Stop the progress timer and optionally update a button

        private void StopPortTableBusyTimer(string enableRefreshButton = null)
        {
            // The timer reference is dropped after stopping, so a later tick sees null and does
            // nothing.
            if (portTableBusyTimer != null)
                portTableBusyTimer.Stop();
            portTableBusyTimer = null;

            RefreshButton.TextAlign = ContentAlignment.MiddleCenter;
            RefreshButton.Padding = new Padding(0, 0, 0, 0);

            // With no argument the button keeps its text and enabled state, leaving the caller to
            // set them, as DoSwitchActionCallback does.
            if (enableRefreshButton != null)
            {
                RefreshButton.Text = enableRefreshButton;
                RefreshButton.Enabled = true;
            }
        }

        //! Create dictionary of port associations and retrieve list of available ports

        private void FindPorts()
        {
            // Removing the old table, cancelling both kinds of request and resetting the ids
            // ensures no earlier reply can change the new table.
            ClearPortTable();
            portTableSwitchAddress = "";
            PRIRETIASwitchInterface.Instance.CancelQueuedRequests(-1, "userControl");
            PRIRETIASwitchInterface.Instance.CancelQueuedRequests(-1, "userControlLoginTest");
            requestId = -1;
            loginRequestId = -1;

            if (allCameras == null)
                allCameras = new List<Item>();
            else
                allCameras.Clear();
            if (selectedPoePorts == null)
                selectedPoePorts = new Dictionary<string, string>();
            selectedPoePorts.Clear();
            if (originalPoePorts == null)
                originalPoePorts = new Dictionary<string, string>();
            else
                originalPoePorts.Clear();
            if (discoveredCameras == null)
                discoveredCameras = new Dictionary<string, List<string>>();
            else
                discoveredCameras.Clear();

            // The camera list is reloaded on each query so newly added cameras can be matched.
            Utilities.FindLeafNodes(Configuration.Instance.GetItemsByKind(Kind.Camera), ref allCameras);

            // ClearPortTable already restored "Query Ports" and enabled the button; this just
            // re-enables it and stops before contacting the switch.
            if (SwitchParametersNull())
            {
                RefreshButton.Enabled = true;
                return;
            }

            StartPortTableBusyTimer();

            // The query uses the address in the text box; DoSwitchActionCallback later checks that
            // the reply is still for that address.
            requestId = PRIRETIASwitchInterface.Instance.QueueSwitchAction(this, "userControl", textBoxIPAddress.Text, null, "loadSwitchPortsAndMacs", SwitchActionCallback, null, 10000);

            // A negative id means the request was not queued, so the busy display is reset at
            // once.
            if (requestId < 0)
            {
                StopPortTableBusyTimer("Query Ports");
            }
        }

        //! Callback from communication with switch in the background

        private static void SwitchActionCallback(object owner, PRIRETIASwitchAction action)
        {
            PRIRETIAUserControl uc = (owner as PRIRETIAUserControl);

            // Replies whose id is not the current one are stale, from a cancelled or superseded
            // query, and are ignored.
            if (uc.requestId != action.RequestId)
                return;

            if (action.Action == "loadSwitchPortsAndMacs")
            {
                if ((action.Result == PRIRETIAStandardResponse.Success) && (action.SwitchProperties != null))
                {
                    // The timer is stopped without changing the button text;
                    // DoSwitchActionCallback sets it either way.
                    uc.StopPortTableBusyTimer();
                    uc.DoSwitchActionCallback(action.SwitchProperties);
                }
                else if (action.Result == PRIRETIAStandardResponse.Incompatible)
                {
                    uc.ErrorMessageLabel.Text = "The selected switch is not compatible with this plug-in.";
                    uc.ErrorMessageLabel.Visible = true;
                    uc.StopPortTableBusyTimer("Query Ports");
                }
                else
                {
                    // Any other result, or success with no switch properties, shows the result
                    // value as an error.
                    uc.ErrorMessageLabel.Text = "Error: " + action.Result;
                    uc.ErrorMessageLabel.Visible = true;
                    uc.StopPortTableBusyTimer("Query Ports");
                }
            }
        }

        //! Search for a requested communication mode

        private void ConfigureSwitchConnectionMode(string mode)
        {
            // Sends a "saveSwitch" request that marks only ConnectionMode as changed, asking the
            // switch to enable that mode, and reports through LoginTestCallback.
            LoginTestButton.Enabled = false;
            LoginTestResult.Text = "Configuring...";
            LoginTestResult.ForeColor = label1.ForeColor;
            PRIRETIASwitchProperties properties = new PRIRETIASwitchProperties(IPAddress);
            properties.SwitchProperties.Clear();
            properties.SwitchProperties.Add("Username", Username);
            properties.SwitchProperties.Add("Password", Password);
            properties.SwitchProperties.Add("ConnectionMode", mode);
            properties.ChangedProperties.Add("ConnectionMode");
            // Its reply carries Action "saveSwitch", so LoginTestCallback shows the "Try again?"
            // wording and the user may retry repeatedly.
            loginRequestId = PRIRETIASwitchInterface.Instance.QueueSwitchAction(this, "userControlLoginTest", IPAddress, null, "saveSwitch", LoginTestCallback, properties, 10000);

            if (loginRequestId < 0)
            {
                LoginTestButton.Enabled = true;
                LoginTestResult.Text = "Busy";
                LoginTestResult.ForeColor = Color.Red;
            }
        }

        //! Callback from communication with switch in the background

        private static void LoginTestCallback(object owner, PRIRETIASwitchAction action)
        {
            PRIRETIAUserControl uc = (owner as PRIRETIAUserControl);

            // Same stale-reply check as SwitchActionCallback; OnUserChange and FindPorts reset
            // loginRequestId to -1 so their earlier replies are dropped.
            if (uc.loginRequestId != action.RequestId)
                return;

            uc.LoginTestButton.Enabled = true;
            uc.LoginTestResult.Text = "";

            if (action.Result == PRIRETIAStandardResponse.Success)
            {
                uc.LoginTestResult.Text = "Succeeded";
                uc.LoginTestResult.ForeColor = Color.Green;
            }
            else if (action.Result == PRIRETIAStandardResponse.InvalidCredentials)
            {
                uc.LoginTestResult.Text = "Invalid Credentials";
                uc.LoginTestResult.ForeColor = Color.Red;
            }
            else if (action.Result == PRIRETIAStandardResponse.TelnetFailed)
            {
                string message;

                // "saveSwitch" means an attempt to enable Telnet just failed; any other action
                // means the first login test failed.
                if (action.Action == "saveSwitch")
                {
                    message = "Failed to enable Telnet access.  Try again?";
                }
                else
                {
                    message = "The switch is responding but Telnet access has failed.  Shall I to attempt to enable Telnet and retest?";
                }

                // Choosing Yes starts ConfigureSwitchConnectionMode, which reuses this callback
                // for its reply.
                if (System.Windows.MessageBox.Show(message, "Error", System.Windows.MessageBoxButton.YesNo) == System.Windows.MessageBoxResult.Yes)
                {
                    uc.ConfigureSwitchConnectionMode("Telnet");
                }
                else
                {
                    uc.LoginTestResult.Text = "Telnet Failed";
                    uc.LoginTestResult.ForeColor = Color.Red;
                }
            }
            else if (action.Result == PRIRETIAStandardResponse.SSHFailed)
            {
                string message;

                if (action.Action == "saveSwitch")
                {
                    message = "Failed to enable SSH access.  Try again?";
                }
                else
                {
                    message = "The switch is responding but SSH access has failed.  Shall I to attempt to enable SSH and retest?";
                }

                if (System.Windows.MessageBox.Show(message, "Error", System.Windows.MessageBoxButton.YesNo) == System.Windows.MessageBoxResult.Yes)
                {
                    uc.ConfigureSwitchConnectionMode("SSH");
                }
                else
                {
                    System.Windows.MessageBox.Show("Please connect to the switch using its graphical or command-line interface to correct the problem.");
                    uc.LoginTestResult.Text = "SSH Failed";
                    uc.LoginTestResult.ForeColor = Color.Red;
                }
            }
            else if (action.Result == PRIRETIAStandardResponse.ManualConfigRequired)
            {
                string message = "There is a configuration problem on the switch that must be corrected manually";

                // Details, when present, go in parentheses before the period. Example: Details "x"
                // gives "...corrected manually (x)." followed by the instructions.
                if ((action.Details != null) && (action.Details != ""))
                {
                    message += " (" + action.Details + ")";
                }
                message += ".\r\n\r\n";
                message += "Please connect to the switch using graphical GUI or command-line interface to correct the problem.";

                uc.LoginTestResult.Text = "Configuration failed.";
                uc.LoginTestResult.ForeColor = Color.Red;
                System.Windows.MessageBox.Show(message);
            }
            else
            {
                uc.LoginTestResult.Text = "Connection Failed";
                uc.LoginTestResult.ForeColor = Color.Red;
            }
        }

        //! Copy stored port assignments into selected port table or record port discovery

        private void GetCameraPortAssignments(PRIRETIASwitchProperties properties)
        {
            // Matching uses the saved switch name, not the text box, because stored camera records
            // carry the saved name.
            string switchName = originalSwitchName;

            if (allCameras != null)
            {
                foreach (Item camera in allCameras)
                {
                    Dictionary<string, string> propSet = Configuration.Instance.GetAssociatedProperties(camera, PRIRETIADefinition.PRIRETIATabPluginId).Properties;
                    bool foundOther = false;

                    // Get any stored port settings

                    if (propSet.TryGetValue("SwitchName", out string cameraSwitch))
                    {
                        if (cameraSwitch == switchName)
                        {
                            if (propSet.TryGetValue("SwitchPort", out string port))
                            {
                                // A stored port is recorded only if the switch reported that port;
                                // assignments to unknown ports are ignored.
                                if (originalPoePorts.ContainsKey(port))
                                    originalPoePorts[port] = camera.Name;
                            }
                        }
                        else if (cameraSwitch != "")
                        {
                            // A non-empty name of another switch marks the camera as assigned
                            // elsewhere; an empty name counts as unassigned.
                            foundOther = true;
                        }
                    }

                    // If we're re-using a camera from another switch, don't do discovery

                    if (!foundOther && camera.Properties.TryGetValue("MacAddress", out string cameraMac))
                    {
                        // A camera is added under every port whose MAC table holds its MAC, so it
                        // may appear on several ports; AutoPopulatePortTable warns about that.
                        foreach (string port in originalPoePorts.Keys)
                        {
                            if (properties.PortHasMac(port, cameraMac))
                            {
                                if (!discoveredCameras.ContainsKey(port))
                                    discoveredCameras.Add(port, new List<string>());
                                discoveredCameras[port].Add(camera.Name);
                            }
                        }
                    }
                }
            }
        }

        //! Called after host communication process has finished

        private void DoSwitchActionCallback(PRIRETIASwitchProperties properties)
        {
            bool restartQuery = false;

            // The address was edited while the query ran, so the reply is discarded and the user
            // must query again.
            if (properties.SwitchAddress != textBoxIPAddress.Text)
            {
                restartQuery = true;
            }
            else
            {
                if (properties.SwitchProperties.TryGetValue("SwitchCompatible", out string compatible))
                {
                    // Only the exact string "true" counts as compatible; a missing flag is
                    // reported separately.
                    if (compatible != "true")
                    {
                        ErrorMessageLabel.Text = "The selected switch is not compatible with this plug-in.";
                        ErrorMessageLabel.Visible = true;
                        restartQuery = true;
                    }
                }
                else
                {
                    ErrorMessageLabel.Text = "Failed to determine switch compatibility with this plug-in.";
                    ErrorMessageLabel.Visible = true;
                    restartQuery = true;
                }
            }

            if (restartQuery)
            {
                RefreshButton.Text = "Query Ports";
                RefreshButton.Enabled = true;
                return;
            }

            portTableSwitchAddress = properties.SwitchAddress;

            ErrorMessageLabel.Visible = false;

            originalPoePorts.Clear();
            // Ports come from the switch's MAC table keys, sorted by Utilities.SortPortList, and
            // all start with no camera.
            List<string> sortedPorts = properties.MacAddressTable.Keys.ToList();
            Utilities.SortPortList(ref sortedPorts);

            foreach (string port in sortedPorts)
            {
                originalPoePorts.Add(port, "");
            }

            // Must follow the port list, since it only records assignments and discoveries for
            // ports already in originalPoePorts.
            GetCameraPortAssignments(properties);

            selectedPoePorts.Clear();

            // Selections start equal to the stored assignments, so the fresh table shows no
            // changes.
            foreach (KeyValuePair<string, string> kvp in originalPoePorts)
            {
                selectedPoePorts.Add(kvp.Key, kvp.Value);
            }

            MakePortTable();

            // Auto-assign is offered only when at least one camera MAC was found on a port.
            AssignCamerasButton.Enabled = (discoveredCameras.Count > 0);
        }

        //! Populate port dropdowns with discovered cameras

        private void AutoPopulatePortTable()
        {
            // Returns before clearing anything, so with no discoveries the selections stay as they
            // are.
            if (discoveredCameras.Count == 0)
                return;

            List<string> warnings = new List<string>();
            Dictionary<string, int> FoundTimes = new Dictionary<string, int>();
            Dictionary<string, string> optimalAutoMap;

            foreach (KeyValuePair<string, List<string>> kvp in discoveredCameras)
            {
                // Warnings are collected for ports with several cameras and for cameras on several
                // ports, then shown together after the mapping.
                if (kvp.Value.Count > 1)
                    warnings.Add("More than one camera was discovered on port " + kvp.Key);

                foreach (string camera in kvp.Value)
                {
                    if (!FoundTimes.ContainsKey(camera))
                        FoundTimes.Add(camera, 1);
                    else
                        FoundTimes[camera] += 1;
                }
            }

            foreach (KeyValuePair<string, int> kvp in FoundTimes)
            {
                if (kvp.Value > 1)
                    warnings.Add("Camera \"" + kvp.Key + "\" was discovered on more than one port.");
            }

            // Every selection is cleared first, so ports with no discovered camera end up blank,
            // dropping their stored assignment.
            foreach (KeyValuePair<string, string> kvp in originalPoePorts)
            {
                selectedPoePorts[kvp.Key] = "";
            }

            optimalAutoMap = new Dictionary<string, string>();

            // search for better matches

            foreach (KeyValuePair<string, string> kvp in originalPoePorts)
            {
                // Greedy pass in port order: each port takes an unused camera seen on the fewest
                // ports, the first in the list on a tie. Example: port 1 has [A,B] and port 2 has
                // [A], with A seen twice and B once; port 1 takes B and port 2 takes A.
                if (discoveredCameras.TryGetValue(kvp.Key, out List<string> sets))
                {
                    string bestCamera = "";
                    int smallestValue = 99999;

                    foreach (string camera in sets)
                    {
                        // optimalAutoMap records cameras already placed, so no camera is given two
                        // ports.
                        if (!optimalAutoMap.ContainsKey(camera))
                        {
                            if ((bestCamera == "") || (FoundTimes[camera] < smallestValue))
                            {
                                bestCamera = camera;
                                smallestValue = FoundTimes[camera];
                            }
                        }
                    }

                    if (bestCamera != "")
                    {
                        selectedPoePorts[kvp.Key] = bestCamera;
                        optimalAutoMap.Add(bestCamera, kvp.Key);
                    }
                }
            }

            if (warnings.Count > 0)
            {
                // "Warning" becomes "Warnings" for more than one, and warnings are separated by
                // blank lines.
                string message = "Warning" + ((warnings.Count == 1) ? "" : "s") + ":\n\n";
                string separator = "";

                foreach (string warning in warnings)
                {
                    message += separator + warning;
                    separator = "\n\n";
                }
                MessageBox.Show(message);
            }
        }

        //! Remove the dynamically generated port table controls and release request id

        private void ClearPortTable()
        {
            // portTableDisplayed false makes EvalPortTableChanges return false until MakePortTable
            // sets it again.
            portTableDisplayed = false;
            ClearButton.Enabled = false;
            AssignCamerasButton.Enabled = false;
            // Also resets the button to "Query Ports" and enables it.
            StopPortTableBusyTimer("Query Ports");
            ErrorMessageLabel.Visible = false;

            List<Control> removeList = new List<Control>();
            // Dynamic controls are gathered first and removed afterwards, because removing them
            // while enumerating Controls would change the collection being enumerated.
            foreach (Control c in this.Controls)
            {
                if ((c.Tag != null) && (c.Tag.ToString() == "DynamicData"))
                {
                    removeList.Add(c);
                }
            }

            foreach (Control c in removeList)
            {
                Controls.Remove(c);
            }
        }

        //! Update port selections after one is changed

        private void CameraIndexChanged(object sender, EventArgs e)
        {
            // Skips changes made by this method itself when it reverts or clears a dropdown.
            if (internalChange == true)
                return;

            ComboBox Dropdown = sender as ComboBox;
            // The port is recovered from the control name set in MakePortTable, "DynamicCamera_"
            // plus the port.
            string Port = Dropdown.Name.Replace("DynamicCamera_", "");
            string Camera = Dropdown.Text;
            EnvironmentManager.Instance.Log(false, "PRIRETIAUserControl", "Camera for " + Port + " changed to " + Camera, null);

            foreach (Item item in allCameras)
            {
                if (item.Name == Camera)
                {
                    Dictionary<string, string> propSet = Configuration.Instance.GetAssociatedProperties(item, PRIRETIADefinition.PRIRETIATabPluginId).Properties;
                    if (propSet.TryGetValue("SwitchName", out string assignedSwitch))
                    {
                        // A camera stored under another non-empty switch name is refused, and the
                        // dropdown is put back to its previous selection.
                        if ((assignedSwitch != "") && (assignedSwitch != originalSwitchName))
                        {
                            MessageBox.Show("That camera is assigned to switch " + assignedSwitch + ".\n\nYou must unassign the camera from that switch before assigning it here.");
                            internalChange = true;
                            Dropdown.Text = selectedPoePorts[Port];
                            internalChange = false;
                            return;
                        }
                    }
                    // The same camera shown in another dropdown is cleared there, so each camera
                    // stays on at most one port.
                    foreach (Control c in Controls)
                    {
                        if ((c.Name != Dropdown.Name) && c.Name.StartsWith("DynamicCamera_") && (c.Text == Camera))
                        {
                            string otherPort = c.Name.Replace("DynamicCamera_", "");
                            internalChange = true;
                            selectedPoePorts[otherPort] = "";
                            c.Text = ""; // This is not quite recursive since we know the target name is guaranteed unique
                            internalChange = false;
                        }
                    }
                    break;
                }
            }
            // Choosing the blank entry also lands here and unassigns the port.
            selectedPoePorts[Port] = Camera;
            if (EvalPortTableChanges())
                ConfigurationChangedByUser?.Invoke(this, new EventArgs());
        }

        //! Compare port table against original dictionary

        private bool EvalPortTableChanges(bool ignoreCleared = false)
        {
            bool anyChange = false;
            // anySelection stays true only when every port is blank; ClearButton is then disabled
            // because there is nothing to clear.
            bool anySelection = true;

            // With no table shown there is nothing to compare, so no change is reported.
            if ((selectedPoePorts == null) || (portTableDisplayed == false))
            {
                return false;
            }

            foreach (KeyValuePair<string, string> kvp in selectedPoePorts)
            {
                bool changedPort = false;

                if (kvp.Value != "")
                    anySelection = false;

                if (originalPoePorts.TryGetValue(kvp.Key, out string originalCamera))
                {
                    changedPort = (originalCamera != kvp.Value);
                    if (changedPort)
                        anyChange = true;
                }

                // The port label of a changed row turns BlueViolet; others go back to the colour
                // captured on first use.
                foreach (Control ctrl in Controls)
                {
                    if (ctrl.Name == "DynamicPort_" + kvp.Key)
                    {
                        if (originalColor == Color.Empty)
                            originalColor = ctrl.ForeColor;
                        ctrl.ForeColor = (changedPort) ? Color.BlueViolet : originalColor;
                    }
                }
            }

            ClearButton.Enabled = !anySelection;

            // With ignoreCleared, an all-blank table counts as unchanged, so the warnings for
            // refresh, auto-assign and clear are skipped in that case.
            if (anySelection && ignoreCleared)
                return false;

            return anyChange;
        }

        //! Construct port/camera selector

        private void MakePortTable()
        {
            // Rows start just below the two headings and stack downward, each as tall as its combo
            // box; the port label is one pixel narrower than its heading.
            int portTop = PortHeading.Location.Y + PortHeading.Size.Height;
            int portLeft = PortHeading.Location.X;
            int cameraTop = CameraHeading.Location.Y + CameraHeading.Size.Height;
            int cameraLeft = CameraHeading.Location.X;
            int portWidth = PortHeading.Width - 1;
            int cameraWidth = CameraHeading.Width;

            List<string> sortedPorts = selectedPoePorts.Keys.ToList();
            Utilities.SortPortList(ref sortedPorts);

            foreach (string Port in sortedPorts)
            {
                ComboBox dd = new ComboBox();
                dd.Location = new Point(cameraLeft, cameraTop);
                dd.Name = "DynamicCamera_" + Port;
                dd.Size = new Size(cameraWidth, 21);
                dd.DropDownStyle = ComboBoxStyle.DropDownList;
                dd.Tag = "DynamicData";
                // Items are a blank entry, the current selection, then the sorted discovered
                // cameras other than it; only these cameras can be chosen for the port.
                dd.Items.Add("");
                if (selectedPoePorts[Port] != "")
                {
                    dd.Items.Add(selectedPoePorts[Port]);
                }
                if (discoveredCameras.ContainsKey(Port))
                {
                    discoveredCameras[Port].Sort();
                    
                    foreach (string camera in discoveredCameras[Port])
                    {
                        if (camera != selectedPoePorts[Port])
                        {
                            dd.Items.Add(camera);
                        }
                    }
                }
                // A dropdown with only the blank entry is disabled, since there is nothing to
                // pick.
                dd.Enabled = (dd.Items.Count > 1);
                dd.Text = selectedPoePorts[Port];
                // The handler is attached after Text is set, so filling the row does not count as
                // a user selection.
                dd.SelectedIndexChanged += new EventHandler(this.CameraIndexChanged);
                this.Controls.Add(dd);

                int height = dd.Size.Height;

                Label lb = new Label();
                lb.AutoSize = false;
                lb.BorderStyle = BorderStyle.FixedSingle;
                lb.TextAlign = ContentAlignment.MiddleLeft;
                lb.Location = new Point(portLeft, portTop);
                lb.Name = "DynamicPort_" + Port;
                lb.Size = new Size(portWidth, height);
                lb.Tag = "DynamicData";
                lb.Text = Port;
                this.Controls.Add(lb);

                portTop += height;
                cameraTop += height;
            }

            // A blank label below the last row, tagged so ClearPortTable removes it with the rows;
            // it extends the area the scrolling layout includes.
            Label marginLabel = new Label();
            marginLabel.AutoSize = true;
            marginLabel.Location = new Point(portLeft, portTop);
            marginLabel.Name = "MarginLabel";
            marginLabel.Tag = "DynamicData";
            marginLabel.Text = " ";
            this.Controls.Add(marginLabel);

            RefreshButton.Text = "Refresh Table";
            RefreshButton.Enabled = true;
            portTableDisplayed = true;

            // After auto-assign or clear the selections differ from the stored ones, so the host
            // is told there is something to save.
            if (EvalPortTableChanges())
                ConfigurationChangedByUser?.Invoke(this, new EventArgs());
        }

        //! Inform user of port configuration change, possibly lost upon refresh

        private bool UnsavedWarning(string action, bool ignoreCleared = false)
        {
            // Returns true when the caller may go ahead, either because nothing changed or because
            // the user pressed OK.
            if (!EvalPortTableChanges(ignoreCleared))
                return true;

            return (MessageBox.Show("You have unsaved camera port assignments.\n\nDiscard these assignments and " + action + " anyway?", "Warning", MessageBoxButtons.OKCancel) == DialogResult.OK);
        }

        //! Handler for refresh button

        private void RefreshButton_Click(object sender, EventArgs e)
        {
            // Queries use saved settings, so edited but unsaved parameters block the query.
            if (SwitchParametersChanged())
            {
                MessageBox.Show("The switch parameters have changed.  Please save this switch's configuration to enable discovery of switch ports.");
                return;
            }
            if (SwitchParametersNull())
            {
                MessageBox.Show("Please enter and save a valid switch IP address, username, and password to enable discovery of switch ports.");
                return;
            }
            // Called before FindPorts clears the table, because EvalPortTableChanges reports
            // nothing once the table is gone.
            if (UnsavedWarning("refresh the port table", true) == false)
                return;
            FindPorts();
        }

        //! Handler for auto-assign button

        private void AssignCamerasButton_Click(object sender, EventArgs e)
        {
            if (UnsavedWarning("automatically assign discovered cameras", true) == false)
                return;
            // The selections survive ClearPortTable; AutoPopulatePortTable then rewrites them and
            // MakePortTable draws the result.
            ClearPortTable();
            AutoPopulatePortTable();
            MakePortTable();
        }

        //! Handler for clear button

        private void ClearButton_Click(object sender, EventArgs e)
        {
            if (UnsavedWarning("clear camera assignments", true) == false)
                return;

            ClearPortTable();

            // All selections become blank while originalPoePorts keeps the stored ones, so the
            // rebuilt table shows every assigned port as changed.
            if (originalPoePorts != null)
            {
                foreach (KeyValuePair<string, string> kvp in originalPoePorts)
                {
                    selectedPoePorts[kvp.Key] = "";
                }
            }

            MakePortTable();
        }

        //! Handler for login test button

        private void LoginTestButton_Click(object sender, EventArgs e)
        {
            // Nothing happens when the address, username or password is missing or invalid.
            if (SwitchParametersNull() == false)
            {
                PRIRETIASwitchInterface.Instance.CancelQueuedRequests(-1, "userControlLoginTest");

                LoginTestButton.Enabled = false;
                LoginTestResult.Text = "Testing...";
                LoginTestResult.ForeColor = label1.ForeColor;
                PRIRETIASwitchProperties properties = new PRIRETIASwitchProperties(IPAddress);
                properties.SwitchProperties.Clear();
                properties.SwitchProperties.Add("Username", Username);
                properties.SwitchProperties.Add("Password", Password);
                properties.SwitchProperties.Add("ConnectionMode", ConnectionMode);
                // Tests the values currently in the fields, saved or not.
                loginRequestId = PRIRETIASwitchInterface.Instance.QueueSwitchAction(this, "userControlLoginTest", IPAddress, null, "loginTest", LoginTestCallback, properties, 10000);

                if (loginRequestId < 0)
                {
                    LoginTestButton.Enabled = true;
                    LoginTestResult.Text = "Busy";
                    LoginTestResult.ForeColor = Color.Red;
                }
            }
        }

        //! Handler for connection mode change

        private void ConnectionModeButtonChanged(object sender, EventArgs e)
        {
            RadioButton radioButton = sender as RadioButton;
            // CheckedChanged fires for both radio buttons when the choice moves; only the newly
            // checked one acts.
            if (radioButton.Checked == true)
            {
                ConnectionMode = (radioButton == UseTelnetButton) ? "Telnet" : "SSH";
                ConfigurationChangedByUser?.Invoke(this, new EventArgs());
            }
        }

        //! Handler for browser launcher button

        private void LaunchBrowserButton_Click(object sender, EventArgs e)
        {
            string address = IPAddress;

            // Opens only for an address that parses as a valid IP, always over HTTPS.
            if (Utilities.IsValidIP(address))
                Process.Start($"https://{address}/");
        }
    }
}
