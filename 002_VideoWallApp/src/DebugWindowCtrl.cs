/*
 * Hosts the debug console over a DebugViewModel kept in a static property, so the model and its
 * log outlive the window and can be passed back in when it reopens. IsShowed stays true from
 * construction until close, and that flag gates OnReceiveMessage.
 */
using System.Windows;
using System.Windows.Controls;

namespace VideoWallApp
{
    public partial class DebugWindow : Window
    {
        // Data
        public static DebugViewModel DebugInfo { get; private set; }

        public DebugWindow(DebugViewModel vm = null)
        {
            InitializeComponent();

            // Each construction replaces the static DebugInfo, so the most recently opened
            // window's model is the shared one.
            if (vm == null)
            {
                DebugInfo = new DebugViewModel();
            }
            else
            {
                DebugInfo = vm;
            }
            this.DataContext = DebugInfo;

            // Init data
            DebugInfo.IsShowed = true;
        }

        protected override void OnClosed(System.EventArgs e)
        {
            DebugInfo.IsShowed = false;
            base.OnClosed(e);
        }

        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox text = (TextBox)sender;
            if (text == null)
            {
                return;
            }

            // Show last line
            text.ScrollToEnd();
        }
    }
}
