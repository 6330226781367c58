/*
 * Shows and edits the switch port settings of the camera selected in the Smart Client, inside a
 * side panel. Init builds a shared port-settings helper wired to this panel's controls, resets the
 * cached camera and switch values, registers for selected-camera change messages and forces a
 * first load. Each load finds the camera item in the configuration tree, reads its switch name and
 * port from the plugin's associated properties, and passes them to the helper's LoadPort, using a
 * placeholder where either is missing. Close unregisters the receiver, and the button and checkbox
 * handlers forward to the helper.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Controls;
using System.Windows;
using VideoOS.Platform;
using VideoOS.Platform.ConfigurationItems;
using VideoOS.Platform.Client;
using VideoOS.Platform.Messaging;

using PRIRETIA.SwitchInterface;

namespace PRIRETIA.Client
{
    public partial class PRIRETIASidePanelWpfUserControl : SidePanelWpfUserControl
    {
        /// <summary>
        /// Placeholder for camera, switch and port values that are not known; LoadPort receives it
        /// when no switch or port is configured.
        /// </summary>
        private static readonly string unknownValue = "-----";

        /// <summary>
        /// Token from RegisterReceiver, kept so Close can unregister it; nulled afterwards so a
        /// second Close does nothing.
        /// </summary>
        private object viewChangeReceiver;

        /// <summary>
        /// Camera currently shown; compared with incoming FQIDs so that reselecting the same camera
        /// does not reload it.
        /// </summary>
        private FQID cameraFQID = null;
        private string cameraName;
        private string switchName;
        private string switchPort;
        private PRIRETIAPortSettingsCommon portSettingsCommon;

        public PRIRETIASidePanelWpfUserControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// VMS will call this method when the side panel should open
        /// </summary>
        public override void Init()
        {
            MakePortSettingsCommon();

            cameraFQID = null;
            cameraName = unknownValue;
            switchName = unknownValue;
            switchPort = unknownValue;

            // Register to receive messages about selected camera change
            viewChangeReceiver = EnvironmentManager.Instance.RegisterReceiver(SelectedCameraChangedReceiver, new MessageIdFilter("SmartClient.SelectedCameraChangedIndication"));

            CurrentCamera(null, true);
        }

        void MakePortSettingsCommon()
        {
            // The helper is given the panel's Dispatcher, and every control slot must be assigned
            // before its Init below runs.
            portSettingsCommon = new PRIRETIAPortSettingsCommon("sidepanel", this.Dispatcher, null, null);

            portSettingsCommon.SwitchPort = SwitchPort;
            portSettingsCommon.SwitchName = SwitchName;
            portSettingsCommon.SwitchIPAddress = SwitchIPAddress;
            portSettingsCommon.PRIRETIAPortEnableLabel = PRIRETIAPortEnableLabel;
            portSettingsCommon.PRIRETIAPortEnable = PRIRETIAPortEnable;
            portSettingsCommon.PRIRETIAPortEnableChanged = PRIRETIAPortEnableChanged;
            portSettingsCommon.PRIRETIAPoEEnableLabel = PRIRETIAPoEEnableLabel;
            portSettingsCommon.PRIRETIAPoEEnable = PRIRETIAPoEEnable;
            portSettingsCommon.PRIRETIAPoEEnableChanged = PRIRETIAPoEEnableChanged;
            portSettingsCommon.PRIRETIASecEnableLabel = PRIRETIASecEnableLabel;
            portSettingsCommon.PRIRETIASecEnableText = PRIRETIASecEnableText;
            portSettingsCommon.PRIRETIASecEnableChanged = PRIRETIASecEnableChanged;
            // Power allocation editing and spare PoE line slots are left null for this panel.
            portSettingsCommon.PRIRETIAPowerAllocationLabel = null;
            portSettingsCommon.PRIRETIAPowerAllocation = null;
            portSettingsCommon.PRIRETIAPowerAllocationChanged = null;
            portSettingsCommon.PowerDrawLabel = PowerDrawLabel;
            portSettingsCommon.PowerDraw = PowerDraw;
            portSettingsCommon.PowerAllocationLabel = PowerAllocationLabel;
            portSettingsCommon.PowerAllocation = PowerAllocation;
            portSettingsCommon.SparePoELinesLabel = null;
            portSettingsCommon.SparePoELines = null;
            portSettingsCommon.ApplyButton = ApplyButton;
            portSettingsCommon.CancelButton = CancelButton;
            portSettingsCommon.ErrorMessage = ErrorMessage;
            portSettingsCommon.BusySpinner = BusySpinnerSP;

            portSettingsCommon.Init();
        }

        private FQID QuerySelectedCamera()
        {
            // Only the first selected camera is used; an empty result yields null, so no camera is
            // shown.
            Collection<object> selectedCameras = EnvironmentManager.Instance.SendMessage(new Message("SmartClient.GetSelectedCameraRequest"));
            if (selectedCameras.Count > 0)
                return (FQID)selectedCameras[0];
            else
                return null;
        }

        private void CurrentCamera(VideoOS.Platform.FQID fqid, bool forceReload = false)
        {
            // Cleared before the early return so an error from an earlier camera does not stay
            // visible.
            ErrorMessage.Text = "";

            // Init passes forceReload so the first load happens even when both FQIDs are null.
            if (fqid == cameraFQID && !forceReload)
                return;

            cameraFQID = fqid;

            // If called from the Init function, fqid == null. Query for selected camera.
            if (cameraFQID == null)
                cameraFQID = QuerySelectedCamera();

            CameraName.Text = "";
            // A null cameraFQID or no matching item gives null, which takes the no-camera branch.
            Item camItem = FindCamera(VideoOS.Platform.Configuration.Instance.GetItemsByKind(VideoOS.Platform.Kind.Camera));
            if (camItem == null)
            {
                // Pending switch requests tagged "sidepanelLoad" are cancelled before a new port
                // is loaded.
                PRIRETIASwitchInterface.Instance.CancelQueuedRequests(-1, "sidepanelLoad");
                switchName = unknownValue;
                switchPort = unknownValue;
            }
            else
            {
                cameraName = camItem.Name;
                CameraName.Text = cameraName;

                PRIRETIASwitchInterface.Instance.CancelQueuedRequests(-1, "sidepanelLoad");
                System.Collections.Generic.Dictionary<string, string> properties = null;
                bool problem;

                // Any exception while reading the associated properties is treated the same as a
                // missing switch name.
                try
                {
                    properties = VideoOS.Platform.Configuration.Instance.GetAssociatedProperties(camItem, PRIRETIADefinition.PRIRETIATabPluginId).Properties;
                    // A missing or empty SwitchName counts as not configured; the placeholder then
                    // replaces the null or empty value.
                    if (properties.TryGetValue("SwitchName", out switchName))
                        problem = switchName == "";
                    else
                        problem = true;
                }
                catch
                {
                    problem = true;
                }
                if (problem)
                {
                    ErrorMessage.Text = "No switch configured for this camera.";
                    switchName = unknownValue;
                    switchPort = unknownValue;
                }
                else
                {
                    // The port is only read once a switch name was found, so both placeholders
                    // apply when the switch is missing.
                    if (properties.TryGetValue("SwitchPort", out switchPort))
                        problem = switchPort == "";
                    else
                        problem = true;
                    if (problem)
                    {
                        ErrorMessage.Text = "No switch port configured for this camera.";
                        switchPort = unknownValue;
                    }
                }
            }
            // Runs on every path, so the helper is always reloaded, with placeholders when nothing
            // is configured.
            portSettingsCommon.LoadPort(switchName, switchPort);
        }

        /// <summary>
        /// Depth-first search returning the first item whose FQID equals cameraFQID, descending
        /// into items whose FolderType is not No; a null list or no match returns null.
        /// </summary>
        private VideoOS.Platform.Item FindCamera(List<Item> _list)
        {
            if (cameraFQID == null)
                return null;
            if (_list != null)
            {
                foreach (VideoOS.Platform.Item item in _list)
                {
                    if (item.FQID.Equals(cameraFQID))
                    {
                        return item;
                    }

                    if (item.FQID.FolderType != VideoOS.Platform.FolderType.No)
                    {
                        Item foundItem = FindCamera(item.GetChildren());
                        if (foundItem != null)
                            return foundItem;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// VMS will call this method when the side panel should close
        /// </summary>
        public override void Close()
        {

            // Guards against Close without Init or a repeated Close.
            if (viewChangeReceiver != null)
            {
                EnvironmentManager.Instance.UnRegisterReceiver(viewChangeReceiver);
                viewChangeReceiver = null;
            }
        }

        private object SelectedCameraChangedReceiver(Message message, FQID sender, FQID related)
        {
            // Called before the new camera loads, so the helper still holds the previous camera's
            // port when checking for unsaved edits.
            portSettingsCommon.CheckUnsaved();
            // A null RelatedFQID makes CurrentCamera query the current selection itself.
            CurrentCamera(message.RelatedFQID, false);
            return null;
        }

        /// <summary>
        /// These handlers only forward to the helper, which holds all the port editing logic.
        /// </summary>
        private void PortBox_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            portSettingsCommon.PortBox_Checked(sender, e);
        }

        private void ApplyButton_Click(object sender, RoutedEventArgs e)
        {
            portSettingsCommon.ApplyButton_Click(sender, e);
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            portSettingsCommon.CancelButton_Click(sender, e);
        }

    }
}
