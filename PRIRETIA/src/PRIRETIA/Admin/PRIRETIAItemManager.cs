/*
 * Links the plug-in's switch items in the configuration store to one PRIRETIAUserControl. The host
 * asks for the control, then fills, clears, saves, creates or deletes through this manager, which
 * keeps the item being edited in CurrentItem. Items are stored and listed under the plug-in's id
 * and the kind passed to the constructor.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using VideoOS.Platform;
using VideoOS.Platform.Admin;

namespace PRIRETIA.Admin
{
    /// <summary>
    /// Management Client item manager for switch items: shows a switch in PRIRETIAUserControl, saves it,
    /// and creates, lists and deletes switch items.
    /// </summary>
    public class PRIRETIAItemManager : ItemManager
    {
        private PRIRETIAUserControl _userControl;
        /// <summary>
        /// Kind of the items this manager creates and lists.
        /// </summary>
        private readonly Guid _kind;

        public PRIRETIAItemManager(Guid kind)
        {
            _kind = kind;
        }

        public override UserControl GenerateDetailUserControl()
        {
            _userControl = new PRIRETIAUserControl();
            // The user control's changes reach the host as its unsaved-changes flag.
            _userControl.ConfigurationChangedByUser += ConfigurationChangedByUserHandler;
            return _userControl;
        }

        public override void ReleaseUserControl()
        {
            // Detaches the handler and drops the control; after that, Fill and Clear change only
            // CurrentItem.
            if (_userControl != null)
            {
                _userControl.ConfigurationChangedByUser -= ConfigurationChangedByUserHandler;
                _userControl = null;
            }
        }

        public override void Close()
        {
            ReleaseUserControl();
        }

        public override void FillUserControl(Item item)
        {
            CurrentItem = item;
            // FillContent sets only the fields the item holds, so the control is cleared first.
            _userControl?.ClearContent();
            _userControl?.FillContent(item);
        }

        public override void ClearUserControl()
        {
            CurrentItem = null;
            _userControl?.ClearContent();
        }

        public override bool ValidateAndSaveUserControl()
        {
            if (CurrentItem != null && _userControl != null)
            {
                // The control's values are copied into the item before it is stored.
                _userControl.UpdateItem(CurrentItem);
                Configuration.Instance.SaveItemConfiguration(PRIRETIADefinition.PRIRETIAPluginId, CurrentItem);
            }
            // Returns true in every case, including when there was no item or control to save.
            return true;
        }

        public override List<Item> GetItems()
        {
            return Configuration.Instance.GetItemConfigurations(PRIRETIADefinition.PRIRETIAPluginId, null, _kind);
        }

        public override Item CreateItem(Item parentItem, FQID suggestedFQID)
        {
            // The new item is saved at once with a placeholder name, so GetItems returns it before
            // the user edits it.
            CurrentItem = new Item(suggestedFQID, "Enter a name");
            _userControl?.ClearContent();
            _userControl?.FillContent(CurrentItem);
            Configuration.Instance.SaveItemConfiguration(PRIRETIADefinition.PRIRETIAPluginId, CurrentItem);
            return CurrentItem;
        }

        public override void DeleteItem(Item item)
        {
            // CurrentItem is left as it is; the host clears it afterwards by showing no item.
            if (item != null)
            {
                Configuration.Instance.DeleteItemConfiguration(PRIRETIADefinition.PRIRETIAPluginId, item);
            }
        }
    }
}
