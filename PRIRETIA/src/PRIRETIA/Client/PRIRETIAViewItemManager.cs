using System;
using System.Collections.Generic;
using System.Xml.Serialization;

using VideoOS.Platform.Client;
using VideoOS.Platform;

namespace PRIRETIA.Client
{
    /// <summary>
    /// View Item manager creates the view item, including user controls for the properties and the view item.
    /// Settings are view item properties set by the user using the property window.
    /// Each view item of this kind will share the same properties.
    /// </summary>
    public class PRIRETIAViewItemManager : ViewItemManager
    {
        private Guid _someid;
        private string _someName;
        private List<VideoOS.Platform.Item> _configItems;

        public PRIRETIAViewItemManager() : base("PRIRETIAViewItemManager")
        {
        }

        /// <summary>
        /// Restores the saved selection when the stored view item properties are loaded.
        /// </summary>
        public override void PropertiesLoaded()
        {
            // Only items that are in the PRIRETIA folders of this server have a initialized ViewItem manager, if a view holds items that no longer
            // exist, they will not have a manager initialized, and will show as broken items.
            string savedId = GetProperty("SelectedGUID");
            // The config items are fetched before SomeId is set, because its setter looks up the
            // name in this list.
            _configItems = VideoOS.Platform.Configuration.Instance.GetItemConfigurations(PRIRETIADefinition.PRIRETIAPluginId, null, PRIRETIADefinition.PRIRETIAKind);
            // Nothing is restored when no GUID was saved or no config items are returned. SomeName
            // then stays unset.
            if ((savedId != null) && _configItems!= null)
            {
                //set the Guid, which will also find the name
                SomeId = new Guid(savedId);
            }
        }

        public override ViewItemWpfUserControl GenerateViewItemWpfUserControl()
        {
            return new PRIRETIAViewItemWpfUserControl(this);
        }

        public override PropertiesWpfUserControl GeneratePropertiesWpfUserControl()
        {
            return new PRIRETIAPropertiesWpfUserControl(this);
        }

        /// <summary>
        /// List of configured items controlled by the plugin
        /// </summary>
        public List<VideoOS.Platform.Item> ConfigItems { get { return _configItems; } }

        /// <summary>
        /// The item id selected from the list of items available from the server
        /// </summary>
        public Guid SomeId
        {
            // Stores the GUID as a property, takes the name from a config item with the same
            // ObjectId, and saves. The last match wins. With no match the old name stays. Each set
            // saves, including the one made from PropertiesLoaded.
            set 
            {
                _someid = value;
                SetProperty("SelectedGUID", _someid.ToString());
                if (_configItems != null)
                {
                    foreach (Item i in _configItems)
                    {
                        if (i.FQID.ObjectId == _someid)
                        {
                            SomeName = i.Name;
                        }
                    }
                }
                this.SaveProperties();
            }
            get { return _someid; }
        }

        /// <summary>
        /// Name of the item selected from the list of items available from the server
        /// </summary>
        public string SomeName
        { 
            set { _someName = value; }
            get { return _someName; }
        }
    }
}
