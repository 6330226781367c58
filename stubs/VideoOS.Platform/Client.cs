// Stand-in for the video management system's SDK: the Smart Client (WPF) base classes, with only the
// members the plug-in calls or overrides. WPF does not run under Mono, so these load only in a Smart Client.
using System;
using System.Collections.Generic;
using System.Windows.Controls;

namespace VideoOS.Platform.Client
{
    public abstract class SidePanelWpfUserControl : UserControl
    {
        public virtual void Init() { }
        public virtual void Close() { }
    }

    public abstract class PropertiesWpfUserControl : UserControl
    {
        public virtual void Init() { }
        public virtual void Close() { }
    }

    public abstract class ViewItemWpfUserControl : UserControl
    {
        public event EventHandler ClickEvent;
        public event EventHandler DoubleClickEvent;

        public virtual void Init() { }
        public virtual void Close() { }
        public virtual void Print() { }
        public void Print(string name, string information) { }
        public virtual bool Maximizable => false;
        public virtual bool Selectable => false;
        public virtual bool Selected { get; set; }
        protected void FireClickEvent() => ClickEvent?.Invoke(this, EventArgs.Empty);
        protected void FireDoubleClickEvent() => DoubleClickEvent?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>Creates a view item's controls and keeps its properties, which the view stores.</summary>
    public abstract class ViewItemManager
    {
        private readonly Dictionary<string, string> properties = new Dictionary<string, string>();

        protected ViewItemManager(string name) { Name = name; }
        public string Name { get; }
        public event EventHandler PropertyChangedEvent;

        public string GetProperty(string key) => properties.TryGetValue(key, out var value) ? value : null;
        public void SetProperty(string key, string value) => properties[key] = value;
        /// <summary>Stores the properties with the view and tells the view item they changed.</summary>
        public void SaveProperties() => PropertyChangedEvent?.Invoke(this, EventArgs.Empty);
        public virtual void PropertiesLoaded() { }
        public abstract ViewItemWpfUserControl GenerateViewItemWpfUserControl();
        public virtual PropertiesWpfUserControl GeneratePropertiesWpfUserControl() => null;
    }

    public abstract class SidePanelPlugin
    {
        public abstract Guid Id { get; }
        public abstract string Name { get; }
        public virtual void Init() { }
        public virtual void Close() { }
        public abstract SidePanelWpfUserControl GenerateWpfUserControl();
    }

    public abstract class ViewItemPlugin
    {
        public abstract Guid Id { get; }
        public abstract string Name { get; }
        public virtual void Init() { }
        public virtual void Close() { }
        public abstract ViewItemManager GenerateViewItemManager();
    }

    /// <summary>A workspace: a tab of the Smart Client showing its view items.</summary>
    public abstract class WorkSpacePlugin
    {
        public abstract Guid Id { get; }
        public abstract string Name { get; }
        public virtual void Init() { }
        public virtual void Close() { }
        public List<ViewItemManager> ViewItemManagers { get; } = new List<ViewItemManager>();
    }
}
