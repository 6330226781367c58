/*
 * Declares three Smart Client plug-ins, each identified by a fixed id from PRIRETIADefinition and
 * a display name: a side panel, a view item and a workspace that holds one view item manager.
 */
using System;
using VideoOS.Platform.Client;

namespace PRIRETIA.Client
{
    /// <summary>
    /// The Smart Client plug-ins that PRIRETIADefinition registers: each creates one of the client parts.
    /// </summary>
    public class PRIRETIASidePanelPlugin : SidePanelPlugin
    {
        public override Guid Id => PRIRETIADefinition.PRIRETIASidePanelPluginId;
        public override string Name => "PoE Port";
        public override SidePanelWpfUserControl GenerateWpfUserControl() => new PRIRETIASidePanelWpfUserControl();
    }

    public class PRIRETIAViewItemPlugin : ViewItemPlugin
    {
        public override Guid Id => PRIRETIADefinition.PRIRETIAViewItemPluginId;
        public override string Name => "PRIRETIA";
        public override ViewItemManager GenerateViewItemManager() => new PRIRETIAViewItemManager();
    }

    public class PRIRETIAWorkSpacePlugin : WorkSpacePlugin
    {
        public override Guid Id => PRIRETIADefinition.PRIRETIAWorkSpacePluginId;
        public override string Name => "PoE Switches";

        public override void Init()
        {
            // Close clears the list, so an Init that follows a Close again holds a single manager.
            ViewItemManagers.Add(new PRIRETIAWorkSpaceViewItemManager());
        }

        public override void Close()
        {
            ViewItemManagers.Clear();
        }
    }
}
