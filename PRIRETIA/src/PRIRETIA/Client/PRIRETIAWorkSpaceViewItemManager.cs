using VideoOS.Platform.Client;

namespace PRIRETIA.Client
{
    /// <summary>
    /// View Item manager creates the view item, including user controls for the properties and the view item.
    /// Settings are view item properties set by the user using the property window.
    /// Each view item of this kind will share the same properties.
    /// </summary>
    public class PRIRETIAWorkSpaceViewItemManager : ViewItemManager
    {
        /// <summary>
        /// Only the view item control is generated here. This manager adds no properties control.
        /// </summary>
        public PRIRETIAWorkSpaceViewItemManager() : base("PRIRETIAWorkSpaceViewItemManager")
        {
        }

        public override ViewItemWpfUserControl GenerateViewItemWpfUserControl()
        {
            return new PRIRETIAWorkSpaceViewItemWpfUserControl();
        }
    }

}
