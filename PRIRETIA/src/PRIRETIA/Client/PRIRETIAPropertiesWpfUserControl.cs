/*
 * Binds a combo box to the view item manager's ConfigItems, preselects the item matching SomeId in
 * Init, and writes later picks back to SomeId until Close.
 */
using System.Windows.Controls;
using VideoOS.Platform;
using VideoOS.Platform.Client;

namespace PRIRETIA.Client
{
    /// <summary>
    /// Properties of the view item: a list of the configured switches by name; choosing one sets the
    /// view item manager's SomeId.
    /// </summary>
    public class PRIRETIAPropertiesWpfUserControl : PropertiesWpfUserControl
    {
        private readonly PRIRETIAViewItemManager _viewItemManager;
        private readonly ComboBox _itemList = new ComboBox { DisplayMemberPath = "Name", Margin = new System.Windows.Thickness(4) };

        public PRIRETIAPropertiesWpfUserControl(PRIRETIAViewItemManager viewItemManager)
        {
            _viewItemManager = viewItemManager;
            Content = _itemList;
        }

        public override void Init()
        {
            _itemList.ItemsSource = _viewItemManager.ConfigItems;
            // With no item list, nothing is preselected.
            if (_viewItemManager.ConfigItems != null)
            {
                _itemList.SelectedItem = _viewItemManager.ConfigItems.Find(i => i.FQID.ObjectId == _viewItemManager.SomeId);
            }
            // Subscribed after the preselection, so the preselection does not write SomeId back.
            _itemList.SelectionChanged += ItemSelectionChanged;
        }

        public override void Close()
        {
            _itemList.SelectionChanged -= ItemSelectionChanged;
        }

        private void ItemSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A cleared selection leaves SomeId unchanged.
            if (_itemList.SelectedItem is Item item)
            {
                _viewItemManager.SomeId = item.FQID.ObjectId;
            }
        }
    }
}
