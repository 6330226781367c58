/*
 * Keeps one switch port's state in step between the switch and a WPF panel. The panel builds this
 * object with an owner tag, its dispatcher and an optional initial switch and port, assigns
 * whichever controls it has, then calls Init. LoadPort looks up the switch's address and queues a
 * load. The back end replies on its own thread through SwitchActionCallback, which passes the
 * reply to ShowResult on the panel's dispatcher, where only the reply matching _requestId becomes
 * _loadedPort. The checkboxes are compared with _loadedPort to mark changes, and Apply queues a
 * save of a changed copy.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using VideoOS.Platform;
using PRIRETIA.SwitchInterface;

namespace PRIRETIA.Client
{
    /// <summary>
    /// Port logic behind a panel that shows one switch port: loads the port from the switch, shows it in the
    /// panel's controls, tracks the user's changes and applies them. A control left null is skipped.
    /// </summary>
    public class PRIRETIAPortSettingsCommon
    {
        /// <summary>
        /// Placeholder shown for an unknown address; as a switch name or port it means there is
        /// nothing to load.
        /// </summary>
        private static readonly string unknownValue = "-----";

        private readonly string _ownerTag;
        /// <summary>
        /// Replies are run on this dispatcher because they arrive on another thread.
        /// </summary>
        private readonly Dispatcher _dispatcher;
        private readonly string _initialSwitchName;
        private readonly string _initialSwitchPort;

        private string _switchAddress;
        /// <summary>
        /// Port as passed to LoadPort; it is used in requests and in the unsaved-changes prompt.
        /// </summary>
        private string _switchPort;
        /// <summary>
        /// -1 means no request is pending; a reply with another id is ignored.
        /// </summary>
        private int _requestId = -1;
        /// <summary>
        /// Set while ShowPort fills the checkboxes.
        /// </summary>
        private bool _internalChange = false;
        /// <summary>
        /// The port as last read from the switch; Cancel restores it.
        /// </summary>
        private PRIRETIASwitchPortProperties _loadedPort;

        public TextBlock SwitchPort { get; set; }
        public TextBlock SwitchName { get; set; }
        public TextBlock SwitchIPAddress { get; set; }
        public TextBlock PRIRETIAPortEnableLabel { get; set; }
        public CheckBox PRIRETIAPortEnable { get; set; }
        public TextBlock PRIRETIAPortEnableChanged { get; set; }
        public TextBlock PRIRETIAPoEEnableLabel { get; set; }
        public CheckBox PRIRETIAPoEEnable { get; set; }
        public TextBlock PRIRETIAPoEEnableChanged { get; set; }
        public TextBlock PRIRETIASecEnableLabel { get; set; }
        public TextBlock PRIRETIASecEnableText { get; set; }
        public TextBlock PRIRETIASecEnableChanged { get; set; }
        public TextBlock PRIRETIAPowerAllocationLabel { get; set; }
        public TextBlock PRIRETIAPowerAllocation { get; set; }
        public TextBlock PRIRETIAPowerAllocationChanged { get; set; }
        public TextBlock PowerDrawLabel { get; set; }
        public TextBlock PowerDraw { get; set; }
        public TextBlock PowerAllocationLabel { get; set; }
        public TextBlock PowerAllocation { get; set; }
        public TextBlock SparePoELinesLabel { get; set; }
        public TextBlock SparePoELines { get; set; }
        public Button ApplyButton { get; set; }
        public Button CancelButton { get; set; }
        public TextBlock ErrorMessage { get; set; }
        public Image BusySpinner { get; set; }

        /// <summary>
        /// ownerTag prefixes the tags of the queued requests ("Load", "Save"). switchName and switchPort,
        /// when both are given, are loaded by Init.
        /// </summary>
        public PRIRETIAPortSettingsCommon(string ownerTag, Dispatcher dispatcher, string switchName, string switchPort)
        {
            _ownerTag = ownerTag;
            _dispatcher = dispatcher;
            _initialSwitchName = switchName;
            _initialSwitchPort = switchPort;
        }

        /// <summary>
        /// The controls must be assigned before Init, which clears them and hides the spinner
        /// before any load.
        /// </summary>
        public void Init()
        {
            ShowPort(null);
            ShowBusy(false);
            if ((_initialSwitchName != null) && (_initialSwitchPort != null))
            {
                LoadPort(_initialSwitchName, _initialSwitchPort);
            }
        }

        /// <summary>
        /// Shows the switch and port and queues a "loadPort" request; the placeholder loads nothing.
        /// </summary>
        public void LoadPort(string switchName, string switchPort)
        {
            // Drops this owner's queued loads; resetting _requestId makes ShowResult ignore a late
            // reply to any earlier load or save.
            PRIRETIASwitchInterface.Instance.CancelQueuedRequests(-1, _ownerTag + "Load");
            _requestId = -1;
            _loadedPort = null;
            _switchAddress = null;
            _switchPort = switchPort;
            ShowBusy(false);
            ShowPort(null);
            SetText(SwitchName, switchName);
            SetText(SwitchPort, switchPort);
            SetText(SwitchIPAddress, unknownValue);

            // Stops after showing the placeholder, so the panel stays empty and nothing is queued.
            if ((switchName == unknownValue) || (switchPort == unknownValue))
                return;

            List<Item> switches = new List<Item>();
            Utilities.FindSwitches(ref switches);
            Item switchItem = Utilities.FindItem(switches, Utilities.FindItemBy.NAME, switchName);
            // A switch item without an IPAddress property counts as not configured, the same as a
            // missing item.
            if ((switchItem == null) || !switchItem.Properties.TryGetValue("IPAddress", out _switchAddress))
            {
                SetText(ErrorMessage, "Switch " + switchName + " is not configured.");
                return;
            }
            SetText(SwitchIPAddress, _switchAddress);

            QueueRequest("Load", "loadPort", null);
        }

        /// <summary>
        /// Before the camera changes: offers to apply pending changes.
        /// </summary>
        public void CheckUnsaved()
        {
            // With nothing changed, or no port loaded, there is no prompt.
            if (ChangedProperties().Count == 0)
                return;

            if (MessageBox.Show("You have unapplied changes to port " + _switchPort + ".\n\nApply them now?", "Warning", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                // Yes queues the save; No leaves the edits on the controls until the next LoadPort
                // or ShowPort replaces them.
                ApplyButton_Click(null, null);
            }
        }

        public void PortBox_Checked(object sender, RoutedEventArgs e)
        {
            // Ignores the events that ShowPort raises and any change made before a port is loaded.
            if (_internalChange || (_loadedPort == null))
                return;

            List<string> changed = ChangedProperties();
            // E.g. a loaded PortEnabled of "true" with its box now cleared reads "false", so
            // PortEnabled is listed and marked Changed; ticking the box again removes the mark,
            // and Apply and Cancel are disabled once nothing differs.
            SetText(PRIRETIAPortEnableChanged, changed.Contains("PortEnabled") ? "Changed" : "");
            SetText(PRIRETIAPoEEnableChanged, changed.Contains("PoEEnabled") ? "Changed" : "");
            SetEnabled(ApplyButton, changed.Count > 0);
            SetEnabled(CancelButton, changed.Count > 0);
        }

        /// <summary>
        /// Queues "savePort" with the changed properties; the reply shows the port as the switch has it.
        /// </summary>
        public void ApplyButton_Click(object sender, RoutedEventArgs e)
        {
            List<string> changed = ChangedProperties();
            // An empty list also covers a port that was never loaded, so _loadedPort is set past
            // this point.
            if (changed.Count == 0)
                return;

            // A copy is sent, so _loadedPort keeps the switch's values for Cancel and for change
            // tracking; a missing checkbox keeps the loaded value.
            PRIRETIASwitchPortProperties port = _loadedPort.DeepCopy();
            port.PortProperties["PortEnabled"] = IsChecked(PRIRETIAPortEnable, port.PortProperties["PortEnabled"]);
            port.PortProperties["PoEEnabled"] = IsChecked(PRIRETIAPoEEnable, port.PortProperties["PoEEnabled"]);
            port.ChangedProperties.Clear();
            // The request names only the properties that differ from the loaded port.
            port.ChangedProperties.AddRange(changed);

            PRIRETIASwitchProperties properties = new PRIRETIASwitchProperties(_switchAddress);
            properties.AddPortToPortPropertiesTable(_switchPort, port);

            // Editing is locked until the reply arrives, when ShowPort enables the controls again.
            SetEnabled(PRIRETIAPortEnable, false);
            SetEnabled(PRIRETIAPoEEnable, false);
            SetEnabled(ApplyButton, false);
            SetEnabled(CancelButton, false);
            QueueRequest("Save", "savePort", properties);
        }

        public void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            SetText(ErrorMessage, "");
            ShowPort(_loadedPort);
        }

        private void QueueRequest(string tagSuffix, string action, PRIRETIASwitchProperties properties)
        {
            SetText(ErrorMessage, "");
            // A negative id means the request was not queued; the panel then shows Busy and the
            // last loaded values.
            _requestId = PRIRETIASwitchInterface.Instance.QueueSwitchAction(this, _ownerTag + tagSuffix, _switchAddress, _switchPort, action, SwitchActionCallback, properties, 10000);
            ShowBusy(_requestId >= 0);
            if (_requestId < 0)
            {
                SetText(ErrorMessage, "Busy");
                ShowPort(_loadedPort);
            }
        }

        /// <summary>
        /// Runs on the back end's thread; the reply is handed to the panel's thread.
        /// </summary>
        private static void SwitchActionCallback(object owner, PRIRETIASwitchAction action)
        {
            // owner is the object that queued the request; BeginInvoke returns at once, so the
            // back end does not wait for the panel.
            PRIRETIAPortSettingsCommon common = owner as PRIRETIAPortSettingsCommon;
            common._dispatcher.BeginInvoke(new Action(() => common.ShowResult(action)));
        }

        private void ShowResult(PRIRETIASwitchAction action)
        {
            // Replies to cancelled or superseded requests are dropped.
            if (action.RequestId != _requestId)
                return;

            _requestId = -1;
            ShowBusy(false);

            if ((action.Result == PRIRETIAStandardResponse.Success) && (action.SwitchPortProperties != null))
            {
                // Becomes the new baseline for change tracking and for Cancel.
                _loadedPort = action.SwitchPortProperties.DeepCopy();
                ShowPort(_loadedPort);
            }
            else
            {
                if (action.Result == PRIRETIAStandardResponse.Incompatible)
                    SetText(ErrorMessage, "The switch is not compatible with this plug-in.");
                else if (action.Result == PRIRETIAStandardResponse.AccessDenied)
                    SetText(ErrorMessage, "You do not have access to change this switch.");
                else
                    SetText(ErrorMessage, "Error: " + action.Result + (string.IsNullOrEmpty(action.Details) ? "" : " (" + action.Details + ")"));
                // Restores the controls to the last loaded port, which enables them again after a
                // failed save; after a failed load that port is null, so the controls stay cleared
                // and disabled.
                ShowPort(_loadedPort);
            }
        }

        /// <summary>
        /// Shows the port's values and clears the change marks; null clears and disables the controls.
        /// </summary>
        private void ShowPort(PRIRETIASwitchPortProperties port)
        {
            Dictionary<string, string> p = port?.PortProperties;
            // Only a port that the switch reports as compatible can be edited.
            bool enabled = (p != null) && (p["SwitchCompatible"] == "true");

            // Setting IsChecked raises the boxes' events; the flag makes PortBox_Checked ignore
            // them instead of taking them as user edits.
            _internalChange = true;
            // A null port leaves both boxes unchecked.
            SetCheck(PRIRETIAPortEnable, p?["PortEnabled"]);
            SetCheck(PRIRETIAPoEEnable, p?["PoEEnabled"]);
            _internalChange = false;

            SetText(PRIRETIASecEnableText, (p == null) ? "" : ((p["PortSecurity"] == "true") ? "Enabled" : "Disabled"));
            SetText(PRIRETIAPowerAllocation, p?["PowerMaximum"] ?? "");
            // Power draw and allocation get an mW suffix; the maximum is shown as the switch gives
            // it.
            SetText(PowerDraw, (p == null) ? "" : p["PowerCurrentDraw"] + " mW");
            SetText(PowerAllocation, (p == null) ? "" : p["PowerAllocation"] + " mW");
            SetText(SparePoELines, (p == null) ? "" : ((p["SparePoEEnabled"] == "true") ? "Enabled" : "Disabled"));
            foreach (TextBlock changedMark in new[] { PRIRETIAPortEnableChanged, PRIRETIAPoEEnableChanged, PRIRETIASecEnableChanged, PRIRETIAPowerAllocationChanged })
            {
                SetText(changedMark, "");
            }

            // Only the checkboxes and labels follow compatibility; the value fields are not
            // enabled or disabled here.
            foreach (FrameworkElement control in new FrameworkElement[] { PRIRETIAPortEnableLabel, PRIRETIAPortEnable, PRIRETIAPoEEnableLabel, PRIRETIAPoEEnable,
                PRIRETIASecEnableLabel, PRIRETIAPowerAllocationLabel, PowerDrawLabel, PowerAllocationLabel, SparePoELinesLabel })
            {
                SetEnabled(control, enabled);
            }
            // The shown values equal the loaded ones, so there is nothing to apply or cancel.
            SetEnabled(ApplyButton, false);
            SetEnabled(CancelButton, false);
        }

        private List<string> ChangedProperties()
        {
            List<string> changed = new List<string>();
            if (_loadedPort != null)
            {
                // A missing checkbox falls back to the loaded value and so never counts as
                // changed; only these two properties are tracked.
                if (IsChecked(PRIRETIAPortEnable, _loadedPort.PortProperties["PortEnabled"]) != _loadedPort.PortProperties["PortEnabled"])
                    changed.Add("PortEnabled");
                if (IsChecked(PRIRETIAPoEEnable, _loadedPort.PortProperties["PoEEnabled"]) != _loadedPort.PortProperties["PoEEnabled"])
                    changed.Add("PoEEnabled");
            }
            return changed;
        }

        private void ShowBusy(bool busy)
        {
            if (BusySpinner != null)
                BusySpinner.Visibility = busy ? Visibility.Visible : Visibility.Hidden;
        }

        /// <summary>
        /// An indeterminate box reads as "false".
        /// </summary>
        private static string IsChecked(CheckBox box, string otherwise) => (box == null) ? otherwise : ((box.IsChecked == true) ? "true" : "false");

        private static void SetCheck(CheckBox box, string value)
        {
            if (box != null)
                box.IsChecked = (value == "true");
        }

        private static void SetText(TextBlock block, string text)
        {
            if (block != null)
                block.Text = text;
        }

        private static void SetEnabled(UIElement element, bool enabled)
        {
            if (element != null)
                element.IsEnabled = enabled;
        }
    }
}
