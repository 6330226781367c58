/*
 * Fills a list box with one line per switch that Utilities.FindSwitches returns: its name, four
 * spaces, then its IPAddress property. Init clears the list first, so each call shows a fresh
 * list.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using VideoOS.Platform;
using VideoOS.Platform.Client;

namespace PRIRETIA.Client
{
    /// <summary>
    /// The workspace's view: the configured switches by name and IP address.
    /// </summary>
    public class PRIRETIAWorkSpaceViewItemWpfUserControl : ViewItemWpfUserControl
    {
        private readonly ListBox _switchList = new ListBox();

        public PRIRETIAWorkSpaceViewItemWpfUserControl()
        {
            Content = _switchList;
        }

        public override void Init()
        {
            List<Item> switches = new List<Item>();
            Utilities.FindSwitches(ref switches);

            _switchList.Items.Clear();
            foreach (Item switchItem in switches)
            {
                // A switch without IPAddress leaves address null, which concatenates as empty, so
                // only the name shows.
                switchItem.Properties.TryGetValue("IPAddress", out string address);
                _switchList.Items.Add(switchItem.Name + "    " + address);
            }
        }
    }
}
