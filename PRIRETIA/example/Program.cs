/*
 * Main turns command-line options into a login user, roles and camera items, then starts the
 * plug-in definition and its background plug-ins in administration mode and opens HostForm on the
 * definition's first item node. HostForm puts that node's item manager's detail control beside a
 * name-sorted list of its items. It drives the manager through Add, Save and Delete and reloads
 * the list from the store after each one. A reloading flag keeps list rebuilds from refilling the
 * detail control. When the form closes, the background plug-ins and then the definition are
 * closed.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using VideoOS.Platform;
using VideoOS.Platform.Admin;
using VideoOS.Platform.ConfigurationItems;
using VideoOS.Platform.Login;

namespace PRIRETIAHost
{
    /// <summary>
    /// Plays the VMS hosts' part: loads the plug-in definition as the Management Client and the Event
    /// Server do, starts its background plug-in and shows the switch settings with add, save and delete.
    /// Usage: PRIRETIAHost.exe [--user NAME] [--role NAME=ID]... [--member ROLEID]... [--camera NAME=MAC]...
    /// </summary>
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            // Options start from user admin with no memberships; a later --user option replaces
            // the name.
            LoginSettings user = new LoginSettings { UserName = "admin" };
            // Options are read as name/value pairs, so a final option with no value is ignored,
            // and an unknown option ends the program before anything is started.
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                // The value is split at the first '=' only, so "--camera Lobby=aa=bb" gives the
                // name Lobby and the value aa=bb; --user and --member use the whole value.
                string[] pair = args[i + 1].Split(new[] { '=' }, 2);
                switch (args[i])
                {
                    case "--user": user.UserName = args[i + 1]; break;
                    case "--member": user.GroupMemberShip.Add(args[i + 1]); break;
                    // Adds a role whose name is the text before '=' and whose id is the text after
                    // it.
                    case "--role": new RoleFolder().Roles.Add(new Role(pair[0], pair[1])); break;
                    case "--camera":
                        // Each --camera option stores a camera item on the master site with a new
                        // random id, the given name and a MacAddress property, before the plug-in
                        // is loaded.
                        Item camera = new Item(new FQID(EnvironmentManager.Instance.MasterSite.ServerId, Guid.NewGuid(), Kind.Camera), pair[0]);
                        camera.Properties["MacAddress"] = pair[1];
                        Configuration.Instance.SaveItemConfiguration(Guid.Empty, camera);
                        break;
                    default: Console.Error.WriteLine("Unknown option " + args[i]); return;
                }
            }
            // The user and memberships from the command line are cached before the plug-in is
            // initialized, so they are the ones in effect when it starts.
            LoginSettingsCache.SetLoginSettings(EnvironmentManager.Instance.MasterSite, user);

            // Set before the definition is created and initialized, so Init runs in an
            // administration environment.
            EnvironmentManager.Instance.EnvironmentType = EnvironmentType.Administration;
            PRIRETIA.PRIRETIADefinition definition = new PRIRETIA.PRIRETIADefinition();
            definition.Init();
            foreach (var plugin in definition.BackgroundPlugins)
            {
                plugin.Init();
            }

            // Only the first item node is shown; the window title joins the definition's name and
            // the node's name.
            ItemNode node = definition.ItemNodes[0];
            Application.EnableVisualStyles();
            // As the VMS does, an exception from the plug-in is shown, not fatal.
            Application.ThreadException += (s, e) => MessageBox.Show(e.Exception.Message, "Plug-in error");
            Application.Run(new HostForm(definition.Name + " - " + node.Name, node));

            // Reached once the form has closed; the background plug-ins are closed before the
            // definition.
            foreach (var plugin in definition.BackgroundPlugins)
            {
                plugin.Close();
            }
            definition.Close();
        }
    }

    /// <summary>
    /// The left panel lists the manager's items by name, and the rest of the window is the
    /// manager's detail control.
    /// </summary>
    class HostForm : Form
    {
        private readonly ItemNode node;
        private readonly ItemManager manager;
        private readonly ListBox items = new ListBox { Dock = DockStyle.Fill, DisplayMember = "Name" };
        private readonly string title;
        /// <summary>
        /// True while Reload rebuilds the list, so the selection changes that the rebuild raises do
        /// not call Show.
        /// </summary>
        private bool reloading = false;

        public HostForm(string title, ItemNode node)
        {
            this.title = title;
            this.node = node;
            manager = node.ItemManager;
            Text = title;
            Size = new Size(980, 640);

            // The detail control is generated before the first Fill or Clear call, because those
            // calls act on it.
            Control detail = manager.GenerateDetailUserControl();
            detail.Dock = DockStyle.Fill;
            // An edit adds an asterisk to the title; Show resets the title, so the mark lasts
            // until another item is shown or a reload leaves nothing selected.
            manager.UserChanged += (s, e) => Text = title + " *";

            FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 34 };
            buttons.Controls.Add(MakeButton("Add", (s, e) => Add()));
            buttons.Controls.Add(MakeButton("Save", (s, e) => Save()));
            buttons.Controls.Add(MakeButton("Delete", (s, e) => Delete()));
            Panel left = new Panel { Dock = DockStyle.Left, Width = 240 };
            left.Controls.Add(items);
            left.Controls.Add(buttons);
            // The fill control is added before the docked panel, so WinForms docks the left panel
            // first and the detail control takes the remaining space; the list and the buttons are
            // added in the same order for the same reason.
            Controls.Add(detail);
            Controls.Add(left);

            items.SelectedIndexChanged += (s, e) => { if (!reloading) Show(items.SelectedItem as Item); };
            Reload(null);
        }

        private static Button MakeButton(string text, EventHandler click)
        {
            Button button = new Button { Text = text, Width = 70 };
            button.Click += click;
            return button;
        }

        private void Reload(Guid? select)
        {
            // The list follows the store; the item shown stays as it is.
            reloading = true;
            items.DataSource = manager.GetItems().OrderBy(i => i.Name).ToList();
            // Selects the item whose object id equals select; with null no id matches, so nothing
            // is selected. Setting SelectedItem while reloading leaves the detail control as it
            // is.
            items.SelectedItem = ((System.Collections.Generic.List<Item>)items.DataSource).FirstOrDefault(i => i.FQID.ObjectId == select);
            reloading = false;
            // With no selection the detail control is cleared and the manager's CurrentItem is
            // reset, as happens after Delete.
            if (items.SelectedItem == null)
                Show(null);
        }

        private void Show(Item item)
        {
            if (item == null)
                manager.ClearUserControl();
            else
                manager.FillUserControl(item);
            Text = title;
        }

        private void Add()
        {
            // CreateItem has already saved the new item and filled the detail control, so the
            // reload finds the item and only has to select it.
            Item item = manager.CreateItem(null, new FQID(EnvironmentManager.Instance.MasterSite.ServerId, Guid.NewGuid(), node.Kind));
            Reload(item.FQID.ObjectId);
        }

        private void Save()
        {
            Item item = manager.CurrentItem;
            // After a save the list is rebuilt so that it shows a changed name while the item
            // stays selected.
            if (item != null && manager.ValidateAndSaveUserControl())
                Reload(item.FQID.ObjectId);
        }

        private void Delete()
        {
            if (manager.CurrentItem != null)
            {
                manager.DeleteItem(manager.CurrentItem);
                Reload(null);
            }
        }
    }
}
