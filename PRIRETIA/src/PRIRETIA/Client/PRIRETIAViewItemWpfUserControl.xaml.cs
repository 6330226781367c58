using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

using Color = System.Drawing.Color;
using MediaColor = System.Windows.Media.Color;

using VideoOS.Platform;
using VideoOS.Platform.Client;
using VideoOS.Platform.Messaging;


namespace PRIRETIA.Client
{
    /// <summary>
    /// Interaction logic for PRIRETIAViewItemWpfUserControl.xaml
    /// </summary>
    public partial class PRIRETIAViewItemWpfUserControl : ViewItemWpfUserControl
    {
        private PRIRETIAViewItemManager _viewItemManager;
        private object _themeChangedReceiver;

        #region constructors etc
        /// <summary>
        /// Header colors are set only after InitializeComponent has created the named elements, and
        /// follow the Selected state at construction.
        /// </summary>
        public PRIRETIAViewItemWpfUserControl(PRIRETIAViewItemManager viewItemManager)
        {
            _viewItemManager = viewItemManager;
            InitializeComponent();
            SetHeaderColors();
        }

        /// <summary>
        /// Theme colors are System.Drawing colors. The alpha channel is copied along with red,
        /// green and blue.
        /// </summary>
        private static MediaColor GetWindowsMediaColor(Color inColor)
        {
            return MediaColor.FromArgb(inColor.A, inColor.R, inColor.G, inColor.B);
        }

        /// <summary>
        /// Brushes are rebuilt from the current theme on each call, so theme changes and selection
        /// changes both just call this.
        /// </summary>
        private void SetHeaderColors()
        {
            if (Selected)
            {
                _headerGrid.Background = new SolidColorBrush(GetWindowsMediaColor(VideoOS.Platform.ClientControl.Instance.Theme.ViewItemSelectedHeaderColor));
                _nameTextBlock.Foreground = new SolidColorBrush(GetWindowsMediaColor(VideoOS.Platform.ClientControl.Instance.Theme.ViewItemSelectedHeaderTextColor));
                _headerTextBlock.Foreground = new SolidColorBrush(GetWindowsMediaColor(VideoOS.Platform.ClientControl.Instance.Theme.ViewItemSelectedHeaderTextColor));
            }
            else
            {
                _headerGrid.Background = new SolidColorBrush(GetWindowsMediaColor(VideoOS.Platform.ClientControl.Instance.Theme.ViewItemHeaderColor));
                _nameTextBlock.Foreground = new SolidColorBrush(GetWindowsMediaColor(VideoOS.Platform.ClientControl.Instance.Theme.ViewItemHeaderTextColor));
                _headerTextBlock.Foreground = new SolidColorBrush(GetWindowsMediaColor(VideoOS.Platform.ClientControl.Instance.Theme.ViewItemHeaderTextColor));
            }
        }

        /// <summary>
        /// Prepares the ViewItem for receiving/sending events.
        /// </summary>
        private void SetUpApplicationEventListeners()
        {
            // Paired with RemoveApplicationEventListeners: subscribed in Init, removed in Close.
            _viewItemManager.PropertyChangedEvent += ViewItemManagerPropertyChangedEvent;
            _themeChangedReceiver = EnvironmentManager.Instance.RegisterReceiver(ThemeChangedIndicationHandler,
                new MessageIdFilter(MessageId.SmartClient.ThemeChangedIndication));
        }

        /// <summary>
        /// Remove all listeners
        /// </summary>
        private void RemoveApplicationEventListeners()
        {
            _viewItemManager.PropertyChangedEvent -= ViewItemManagerPropertyChangedEvent;

            // Null check and reset make a second removal leave the receiver alone.
            if (_themeChangedReceiver != null)
            {
                EnvironmentManager.Instance.UnRegisterReceiver(_themeChangedReceiver);
                _themeChangedReceiver = null;
            }
        }
        #endregion

        #region Public virtual methods

        /// <summary>
        /// Initializes the view item. Called by the environment after the view has loaded and the plugin is created.
        /// Once initialized the view item enters a live mode and will recieve calls to 'UpdateDisplay()'
        /// </summary>
        public override void Init()
        {
            SetUpApplicationEventListeners();
        }

        /// <summary>
        /// Close the view item. Called by the environment before the view unloads the plugin.
        /// </summary>
        public override void Close()
        {
            RemoveApplicationEventListeners();
        }

        /// <summary>
        /// The method is called when the user has activated print. The ViewItemManager must
        /// overwrite the print(string name, string information) to learn more about the printing interface. 
        /// </summary>
        public override void Print()
        {
            Print("Name of this item", "Some extra information");
        }

        #endregion

        #region Event Handling

        /// <summary>
        /// Left button fires a click, right button a right click. Other buttons are ignored.
        /// </summary>
        private void ViewItemWpfUserControl_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                FireClickEvent();
            }
            else if (e.ChangedButton == MouseButton.Right)
            {
                FireRightClickEvent(e);
            }
        }

        /// <summary>
        /// Only a left double click fires the double click event.
        /// </summary>
        private void ViewItemWpfUserControl_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                FireDoubleClickEvent();
            }
        }

        public event System.EventHandler RightClickEvent;
        protected virtual void FireRightClickEvent(System.EventArgs e)
        {
            if (RightClickEvent != null)
                RightClickEvent(this, e);
        }


        #endregion

        #region Event listeners

        /// <summary>
        /// The ViewItemManager has changed data. With help of application listeners this control can render them.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ViewItemManagerPropertyChangedEvent(object sender, System.EventArgs e)
        {
            // The name appears only once the manager raises a property change. It is never set at
            // construction.
            _nameTextBlock.Text = _viewItemManager.SomeName;
        }

        /// <summary>
        /// The Smart Client has changed to new theme colors. Use the new Smart Client theme colors
        /// </summary>
        private object ThemeChangedIndicationHandler(VideoOS.Platform.Messaging.Message message,
                                                     FQID destination,
                                                     FQID source)
        {
            SetHeaderColors();
            return null;
        }

        #endregion

        /// <summary>
        /// This view item can be maximized
        /// </summary>
        public override bool Maximizable
        {
            get { return true; }
        }

        /// <summary>
        /// This view item can be selected
        /// </summary>
        public override bool Selectable
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Overridden so that the header colors follow every selection change.
        /// </summary>
        public override bool Selected
        {
            get
            {
                return base.Selected;
            }
            set
            {
                base.Selected = value;
                SetHeaderColors();
            }
        }

    }
}
