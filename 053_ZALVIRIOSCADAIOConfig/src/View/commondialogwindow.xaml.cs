using System.Windows;

namespace ZALVIRIO.SCADA.IOConfig.View
{
    /// <summary>
    /// CommonDialogWindow.xaml
    /// </summary>
    public partial class CommonDialogWindow
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CommonDialogWindow"/> class.
        /// </summary>
        public CommonDialogWindow()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// The content source property
        /// </summary>
        public static readonly DependencyProperty ContentSourceProperty =
            DependencyProperty.Register("ContentSource", typeof(UIElement), typeof(CommonDialogWindow));

        /// <summary>
        /// Gets or sets the content source.
        /// </summary>
        /// <value>
        /// The content source.
        /// </value>
        public UIElement ContentSource
        {
            get { return (UIElement)this.GetValue(ContentSourceProperty); }
            set { this.SetValue(ContentSourceProperty, value); }
        }

        /// <summary>
        /// Handles the Click event of the btn_Save control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs" /> instance containing the event data.</param>
        private void btn_Save_Click(object sender, RoutedEventArgs e)
        {
            // Only a ChannelListView is saved; any other content, or none, still confirms the
            // dialog without saving.
            if (this.ContentSource is ChannelListView)
            {
                ((ChannelListView)this.ContentSource).SaveModel();
            }
            // Setting DialogResult closes the window and makes ShowDialog return true; this works
            // only when the window was opened with ShowDialog. Saving runs first so the caller
            // sees stored changes.
            this.DialogResult = true;
        }

        /// <summary>
        /// Handles the Click event of the btn_cancel control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs" /> instance containing the event data.</param>
        private void btn_cancel_Click(object sender, RoutedEventArgs e)
        {
            // Closing without setting DialogResult makes ShowDialog return false.
            this.Close();
        }
    }
}
