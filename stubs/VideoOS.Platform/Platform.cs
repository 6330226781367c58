// Stand-in for the video management system's SDK (the host that loads the plug-in). It holds only the
// members the plug-in calls, written from those callers, plus the few a host program (the example, the
// tests) uses to play the host: items live in memory, messages are delivered in-process.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Linq;
using VideoOS.Platform.Messaging;

namespace VideoOS.Platform
{
    public enum FolderType { No, SystemDefined, UserDefined }

    public enum EnvironmentType { SmartClient, Administration, Service }

    public static class Kind
    {
        public static readonly Guid Camera = new Guid("8113d916-964a-4b9e-9b8b-e0085ce325b6");
    }

    public class ServerId
    {
        public ServerId(string hostName) { HostName = hostName; }
        public string HostName { get; }
    }

    public class FQID
    {
        public FQID(ServerId serverId, Guid objectId, Guid kind, FolderType folderType = FolderType.No)
        {
            ServerId = serverId; ObjectId = objectId; Kind = kind; FolderType = folderType;
        }
        public ServerId ServerId { get; }
        public Guid ObjectId { get; }
        public Guid Kind { get; }
        public FolderType FolderType { get; }
        public override bool Equals(object obj) => obj is FQID other && other.ObjectId == ObjectId && other.Kind == Kind;
        public override int GetHashCode() => ObjectId.GetHashCode();
    }

    public class Item
    {
        public Item(FQID fqid, string name) { FQID = fqid; Name = name; }
        public FQID FQID { get; }
        public string Name { get; set; }
        public Dictionary<string, string> Properties { get; set; } = new Dictionary<string, string>();
        public List<Item> Children { get; } = new List<Item>();
        public virtual List<Item> GetChildren() => Children;

        internal Item Copy()
        {
            var copy = new Item(FQID, Name) { Properties = new Dictionary<string, string>(Properties) };
            copy.Children.AddRange(Children.Select(c => c.Copy()));
            return copy;
        }
    }

    public class AssociatedProperties
    {
        internal Guid ObjectId, PluginId;
        public Dictionary<string, string> Properties { get; set; } = new Dictionary<string, string>();
    }

    /// <summary>The host's configuration, kept in memory: items by kind, and properties that plug-ins associate with items.</summary>
    public class Configuration
    {
        public static Configuration Instance { get; } = new Configuration();

        private readonly List<Item> items = new List<Item>();
        private readonly Dictionary<(Guid, Guid), Dictionary<string, string>> associated = new Dictionary<(Guid, Guid), Dictionary<string, string>>();

        /// <summary>
        /// This stub's body is empty, while the SDK's version reloads the items of the given kind
        /// from the server. Here a call changes nothing.
        /// </summary>
        public void RefreshConfiguration(Guid kind) { }

        public List<Item> GetItemsByKind(Guid kind)
        {
            lock (items) return items.Where(i => i.FQID.Kind == kind).Select(i => i.Copy()).ToList();
        }

        /// <summary>
        /// This stub ignores the plug-in id and the parent and returns every stored item of the
        /// kind. The SDK returns only the plug-in's own items under that parent.
        /// </summary>
        public List<Item> GetItemConfigurations(Guid pluginId, Item parent, Guid kind) => GetItemsByKind(kind);

        /// <summary>Adds the item, or replaces the stored one with the same id.</summary>
        public void SaveItemConfiguration(Guid pluginId, Item item)
        {
            lock (items)
            {
                items.RemoveAll(i => i.FQID.Equals(item.FQID));
                items.Add(item.Copy());
            }
        }

        public void DeleteItemConfiguration(Guid pluginId, Item item)
        {
            lock (items) items.RemoveAll(i => i.FQID.Equals(item.FQID));
        }

        public AssociatedProperties GetAssociatedProperties(Item item, Guid pluginId)
        {
            lock (items)
            {
                associated.TryGetValue((item.FQID.ObjectId, pluginId), out var stored);
                return new AssociatedProperties { ObjectId = item.FQID.ObjectId, PluginId = pluginId, Properties = new Dictionary<string, string>(stored ?? new Dictionary<string, string>()) };
            }
        }

        public void SaveAssociatedProperties(AssociatedProperties properties)
        {
            lock (items) associated[(properties.ObjectId, properties.PluginId)] = new Dictionary<string, string>(properties.Properties);
        }
    }

    public delegate object MessageReceiver(Message message, FQID destination, FQID sender);

    public class EnvironmentManager
    {
        public static EnvironmentManager Instance { get; } = new EnvironmentManager();

        public EnvironmentType EnvironmentType { get; set; } = EnvironmentType.Administration;
        public FQID MasterSite { get; set; } = new FQID(new ServerId("localhost"), Guid.NewGuid(), Guid.Empty);
        public FQID CurrentSite => MasterSite;

        private readonly ReceiverList receivers = new ReceiverList();

        /// <summary>The host's log: written to standard error.</summary>
        public void Log(bool error, string source, string message, Exception ex)
        {
            Console.Error.WriteLine((error ? "ERROR " : "") + source + ": " + message + (ex == null ? "" : " " + ex.Message));
        }

        public object RegisterReceiver(MessageReceiver receiver, MessageIdFilter filter) => receivers.Add(receiver, filter);

        public void UnRegisterReceiver(object registration) => receivers.Remove(registration);

        /// <summary>Delivers the message to each receiver registered for its id and collects their answers.</summary>
        public Collection<object> SendMessage(Message message)
        {
            var answers = new Collection<object>();
            foreach (var receiver in receivers.For(message.MessageId))
            {
                object answer = receiver(message, null, null);
                if (answer != null) answers.Add(answer);
            }
            return answers;
        }
    }

    /// <summary>Receivers registered with a filter on the message id.</summary>
    internal class ReceiverList
    {
        private readonly List<(MessageReceiver receiver, MessageIdFilter filter)> entries = new List<(MessageReceiver, MessageIdFilter)>();

        public object Add(MessageReceiver receiver, MessageIdFilter filter)
        {
            var entry = (receiver, filter);
            lock (entries) entries.Add(entry);
            return entry;
        }

        public void Remove(object registration)
        {
            lock (entries) entries.Remove(((MessageReceiver, MessageIdFilter))registration);
        }

        public List<MessageReceiver> For(string messageId)
        {
            lock (entries) return entries.Where(e => e.filter.MessageId == messageId).Select(e => e.receiver).ToList();
        }
    }

    public class Theme
    {
        public Color ViewItemHeaderColor { get; set; } = Color.DimGray;
        public Color ViewItemHeaderTextColor { get; set; } = Color.White;
        public Color ViewItemSelectedHeaderColor { get; set; } = Color.SteelBlue;
        public Color ViewItemSelectedHeaderTextColor { get; set; } = Color.White;
    }

    public class ClientControl
    {
        public static ClientControl Instance { get; } = new ClientControl();
        public Theme Theme { get; } = new Theme();
    }

    public static class MessageId
    {
        public static class SmartClient
        {
            public const string ThemeChangedIndication = "SmartClient.ThemeChangedIndication";
        }
    }

    /// <summary>A plug-in's definition: the host creates it, calls Init, then uses what it offers.</summary>
    public abstract class PluginDefinition
    {
        public abstract Guid Id { get; }
        public abstract string Name { get; }
        public virtual Image Icon => null;
        public abstract void Init();
        public abstract void Close();
        public virtual List<ItemNode> ItemNodes => new List<ItemNode>();
        public virtual List<Background.BackgroundPlugin> BackgroundPlugins => new List<Background.BackgroundPlugin>();
        public virtual List<Client.SidePanelPlugin> SidePanelPlugins => new List<Client.SidePanelPlugin>();
        public virtual List<Client.ViewItemPlugin> ViewItemPlugins => new List<Client.ViewItemPlugin>();
        public virtual List<Client.WorkSpacePlugin> WorkSpacePlugins => new List<Client.WorkSpacePlugin>();
    }

    /// <summary>A node of the Management Client's tree: a kind of item and the manager that edits it.</summary>
    public class ItemNode
    {
        public ItemNode(Guid kind, string name, Image icon, Admin.ItemManager itemManager)
        {
            Kind = kind; Name = name; Icon = icon; ItemManager = itemManager;
        }
        public Guid Kind { get; }
        public string Name { get; }
        public Image Icon { get; }
        public Admin.ItemManager ItemManager { get; }
    }
}

namespace VideoOS.Platform.Admin
{
    /// <summary>Edits one kind of item for the Management Client.</summary>
    public abstract class ItemManager
    {
        /// <summary>Raised when the user changed the shown item (the host marks it unsaved).</summary>
        public event EventHandler UserChanged;
        public Item CurrentItem { get; protected set; }

        protected void ConfigurationChangedByUserHandler(object sender, EventArgs e) => UserChanged?.Invoke(sender, e);

        public virtual void Init() { }
        public virtual void Close() { }
        public abstract System.Windows.Forms.UserControl GenerateDetailUserControl();
        public virtual void ReleaseUserControl() { }
        public abstract void FillUserControl(Item item);
        public abstract void ClearUserControl();
        public abstract bool ValidateAndSaveUserControl();
        public abstract List<Item> GetItems();
        public abstract Item CreateItem(Item parentItem, FQID suggestedFQID);
        public abstract void DeleteItem(Item item);
    }
}

namespace VideoOS.Platform.Background
{
    /// <summary>A plug-in that runs without a user interface, in the Event Server.</summary>
    public abstract class BackgroundPlugin
    {
        public abstract Guid Id { get; }
        public abstract string Name { get; }
        public abstract void Init();
        public abstract void Close();
        public virtual List<EnvironmentType> TargetEnvironments => new List<EnvironmentType> { EnvironmentType.Service };
    }
}

namespace VideoOS.Platform.Login
{
    public class LoginSettings
    {
        public string UserName { get; set; }
        /// <summary>Ids of the roles the user is a member of.</summary>
        public List<string> GroupMemberShip { get; set; } = new List<string>();
    }

    public static class LoginSettingsCache
    {
        private static readonly Dictionary<ServerId, LoginSettings> cache = new Dictionary<ServerId, LoginSettings>();

        /// <summary>The host records who signed in to a site.</summary>
        public static void SetLoginSettings(FQID site, LoginSettings settings) { lock (cache) cache[site.ServerId] = settings; }

        public static LoginSettings GetLoginSettings(FQID site)
        {
            lock (cache) return cache.TryGetValue(site.ServerId, out var settings) ? settings : null;
        }
    }
}

namespace VideoOS.Platform.ConfigurationItems
{
    public class Role
    {
        public Role(string displayName, string id) { DisplayName = displayName; Id = id; }
        public string DisplayName { get; }
        public string Id { get; }
    }

    /// <summary>The site's roles; the host adds to Roles.</summary>
    public class RoleFolder
    {
        private static readonly List<Role> roles = new List<Role>();
        public List<Role> Roles => roles;
    }
}

namespace VideoOS.Platform.Messaging
{
    public class Message
    {
        public Message(string messageId, object data = null) { MessageId = messageId; Data = data; }
        public string MessageId { get; }
        public object Data { get; }
        public FQID RelatedFQID { get; set; }
    }

    public class MessageIdFilter
    {
        public MessageIdFilter(string messageId) { MessageId = messageId; }
        public string MessageId { get; }
    }

    public class CommunicationIdFilter : MessageIdFilter
    {
        public CommunicationIdFilter(string messageId) : base(messageId) { }
    }

    public static class MessageCommunicationManager
    {
        private static readonly Dictionary<ServerId, MessageCommunication> started = new Dictionary<ServerId, MessageCommunication>();

        public static void Start(ServerId serverId)
        {
            lock (started) if (!started.ContainsKey(serverId)) started.Add(serverId, new MessageCommunication());
        }

        public static MessageCommunication Get(ServerId serverId)
        {
            lock (started) return started.TryGetValue(serverId, out var communication) ? communication : null;
        }
    }

    /// <summary>Message passing between the site's programs; here they share one process.</summary>
    public class MessageCommunication
    {
        private readonly ReceiverList filters = new ReceiverList();

        public object RegisterCommunicationFilter(MessageReceiver receiver, CommunicationIdFilter filter) => filters.Add(receiver, filter);

        public void UnRegisterCommunicationFilter(object registration) => filters.Remove(registration);

        public void TransmitMessage(Message message, FQID destination, FQID sender, FQID related)
        {
            foreach (var receiver in filters.For(message.MessageId)) receiver(message, destination, sender);
        }
    }
}
