/*
 * Wires the plug-in into the platform. Init fills five lists, the overriding properties hand out
 * those same lists, and Close empties them, so a later Init starts from none. The item node and
 * the background plug-in are added in every environment. The three WPF plug-ins are added through
 * InitClientPlugins only when EnvironmentType is SmartClient, so elsewhere their lists stay empty.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.CompilerServices;
using VideoOS.Platform;
using VideoOS.Platform.Background;
using VideoOS.Platform.Client;
using PRIRETIA.Admin;
using PRIRETIA.Background;
using PRIRETIA.Client;

namespace PRIRETIA
{
    /// <summary>
    /// The plug-in definition: the class the VMS loads. It offers the switch item node to the Management
    /// Client, the event log plug-in to the Event Server and, in the Smart Client only, the side panel, view
    /// item and workspace plug-ins.
    /// </summary>
    public class PRIRETIADefinition : PluginDefinition
    {
        /// <summary>
        /// Id returns PRIRETIAPluginId, and the item node is created with PRIRETIAKind, both for
        /// the node and for its PRIRETIAItemManager.
        /// </summary>
        internal static Guid PRIRETIAPluginId = new Guid("8c3d6a0e-5f1b-4e7a-9d2c-1a4b7e9f0c35");
        internal static Guid PRIRETIAKind = new Guid("2f6e9b41-7c0d-4a58-b3e6-9d1f5a7c2e80");
        internal static Guid PRIRETIATabPluginId = new Guid("c51a7e3f-0b9d-42c6-8e17-6f2a9d4b3c1e");
        internal static Guid PRIRETIABackgroundPluginId = new Guid("7d2b4f90-3e6a-4c1b-a5d8-0f9e3c7b1a62");
        internal static Guid PRIRETIASidePanelPluginId = new Guid("4a9e1c6d-2b7f-4d30-9c85-e3f1a0b6d7c4");
        internal static Guid PRIRETIAViewItemPluginId = new Guid("e0b7d3a5-9f2c-4e61-8a4d-5c1b7f3e9a06");
        internal static Guid PRIRETIAWorkSpacePluginId = new Guid("93f5c2b8-6d1e-4a7f-b0c9-2e8d4a6f1b53");

        /// <summary>
        /// Each list is one instance for the object's life, and the properties below return that
        /// instance itself, so a list read before Init or after Close is empty.
        /// </summary>
        private readonly List<ItemNode> _itemNodes = new List<ItemNode>();
        private readonly List<BackgroundPlugin> _backgroundPlugins = new List<BackgroundPlugin>();
        private readonly List<SidePanelPlugin> _sidePanelPlugins = new List<SidePanelPlugin>();
        private readonly List<ViewItemPlugin> _viewItemPlugins = new List<ViewItemPlugin>();
        private readonly List<WorkSpacePlugin> _workSpacePlugins = new List<WorkSpacePlugin>();

        public override Guid Id => PRIRETIAPluginId;

        public override string Name => "PRIRETIA";

        public override Image Icon => Properties.Resources.priretia_ball;

        public override void Init()
        {
            _itemNodes.Add(new ItemNode(PRIRETIAKind, "PoE Switches", Properties.Resources.router, new PRIRETIAItemManager(PRIRETIAKind)));
            _backgroundPlugins.Add(new PRIRETIABackgroundPlugin());

            // The client plug-ins are WPF classes; they are created only where WPF runs, in the Smart Client.
            if (EnvironmentManager.Instance.EnvironmentType == EnvironmentType.SmartClient)
            {
                InitClientPlugins();
            }
        }

        /// <summary>
        /// Kept as a separate method that is never inlined, so the client plug-in types are
        /// referenced only from code that runs in the Smart Client; inlined into Init, the JIT
        /// would meet them wherever Init is compiled.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void InitClientPlugins()
        {
            _sidePanelPlugins.Add(new PRIRETIASidePanelPlugin());
            _viewItemPlugins.Add(new PRIRETIAViewItemPlugin());
            _workSpacePlugins.Add(new PRIRETIAWorkSpacePlugin());
        }

        /// <summary>
        /// Clearing rather than replacing keeps the instances the properties already gave out,
        /// which then read as empty.
        /// </summary>
        public override void Close()
        {
            _itemNodes.Clear();
            _backgroundPlugins.Clear();
            _sidePanelPlugins.Clear();
            _viewItemPlugins.Clear();
            _workSpacePlugins.Clear();
        }

        public override List<ItemNode> ItemNodes => _itemNodes;

        public override List<BackgroundPlugin> BackgroundPlugins => _backgroundPlugins;

        public override List<SidePanelPlugin> SidePanelPlugins => _sidePanelPlugins;

        public override List<ViewItemPlugin> ViewItemPlugins => _viewItemPlugins;

        public override List<WorkSpacePlugin> WorkSpacePlugins => _workSpacePlugins;
    }
}
