/*
 * Code-behind for the custom EDID dialog, which shows a CustomEDIDViewModel, or a one-item default
 * if none is given. Each row's Browse button opens a file dialog and hands the chosen path to that
 * row's item, which then loads the file.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;


namespace VideoWallApp
{
    /// <summary>
    /// CustomEDIDSettings.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class CustomEDIDSettings : Window
    {
        public CustomEDIDSettings(CustomEDIDViewModel vm)
        {
            InitializeComponent();

            if (null == vm) vm = new CustomEDIDViewModel();
            this.DataContext = vm;
        }

        private void Browse_Click(object sender, RoutedEventArgs e)
        {
            var btn = sender as System.Windows.Controls.Button;
            if (null == btn) return;

            // The button's data context is the row's item, not the dialog's model.
            var vm = btn.DataContext as CustomEDIDItemViewModel;
            if (null == vm) return;

            using (var ofd = new OpenFileDialog())
            {
                ofd.Filter = " hex / bin | *.hex; *.bin| hex | *.hex| bin | *.bin| All Files | *.*";
                var result = ofd.ShowDialog();
                if (System.Windows.Forms.DialogResult.OK == result)
                {
                    // Only an OK result sets FileName; cancelling keeps the previous file and its
                    // data.
                    vm.FileName = ofd.FileName;
                }
            }
        }
    }
}
