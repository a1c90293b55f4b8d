/*
 * Code-behind for the auto power dialog, which shows an AutoPowerViewModel and filters keystrokes
 * before they reach its fields. The combo box accepts digits and Return only while its text is
 * shorter than five characters. The command text boxes check each key against the bound command's
 * length limit and, in hex mode, against the hex digit set, and TextChanged then regroups hex text
 * into space-separated pairs. On load, if the model has no RS232 setup, one is created and a load
 * request is posted for it; the Edit button opens that setup in a modal dialog.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Linq;

namespace VideoWallApp
{
    /// <summary>
    /// AutoPowerSettings.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class AutoPowerSettings : Window
    {
        public AutoPowerSettings(AutoPowerViewModel vm)
        {
            InitializeComponent();

            // A null model is replaced by a fresh default so the bindings always have a source.
            if (null == vm) {
                vm = new AutoPowerViewModel();
            }

            this.DataContext = vm;

        }

        private void ComboBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            var combo = sender as ComboBox;
            if (null == combo) return;

            if (Key.Return == e.Key ||
                (e.Key >= Key.D0 && e.Key <= Key.D9) ||
                (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9))
            {
                // Under five characters the key is let through and the current text is pushed to
                // the bound property; at five or more, digits and Return are swallowed.
                if (string.IsNullOrEmpty(combo.Text) || combo.Text.Length < 5)
                {
                    combo.GetBindingExpression(ComboBox.TextProperty).UpdateSource();
                    return;
                }
                e.Handled = true;
            }
            else if (e.Key != Key.Left && e.Key != Key.Right && e.Key != Key.Back && e.Key != Key.Delete)
            {
                // Apart from digits and Return, only the arrow, Backspace and Delete keys get
                // through.
                e.Handled = true;
            }
        }

        private void TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            var tb = sender as TextBox;
            if (null == tb) return;

            var cmdVm = tb.DataContext as AutoPowerCmdViewModel;
            if (null == cmdVm) return;

            // Printable keys: letters, digits, keypad digits, Space, and any key whose enum value
            // is Oem1 or higher.
            if ((e.Key >= Key.A && e.Key <= Key.Z) ||
                (e.Key >= Key.D0 && e.Key <= Key.D9) ||
                (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9) ||
                (e.Key == Key.Space || e.Key >= Key.Oem1))
            {
                // The count comes from the bound Command before this key is applied, so the key is
                // refused once the count plus one would exceed the channel limit.
                if (cmdVm.CommandLength + 1 > cmdVm.MaxLength)
                {
                    string msg = string.Format("Max length of command is {0}", cmdVm.MaxLength);
                    EventManager.Singleton.PostEvent(EventManager.EVENT_ID.SHOW_MESSAGE, msg);
                    e.Handled = true;
                    return;
                }

                if (cmdVm.UseHex)
                {
                    // In hex mode only 0-9 and A-F pass; Space is refused because TextChanged
                    // inserts the spacing itself.
                    if (e.Key == Key.Space || (e.Key >= Key.Oem1) || (e.Key >= Key.G && e.Key <= Key.Z))
                    {
                        e.Handled = true;
                        return;
                    }
                }
            }

            // Runs for every key not swallowed above and pushes the box's current text to Command.
            tb.GetBindingExpression(TextBox.TextProperty).UpdateSource();
        }

        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            var tb = sender as TextBox;
            if (null == tb) return;

            var cmdVm = tb.DataContext as AutoPowerCmdViewModel;
            if (null == cmdVm) return;

            if (cmdVm.UseAscii) return;

            var change = e.Changes.ElementAt(0);
            if (!string.IsNullOrEmpty(tb.Text))
            {
                int offset = tb.CaretIndex;
                var s = tb.Text.Replace(" ", "");
                bool bEven = ((s.Count() % 2) == 0);

                // When a key completes a pair, the loop below adds a space after it, so the caret
                // is moved one place further to land past that space.
                if ((change.AddedLength > change.RemovedLength) && bEven)
                {
                    offset++;
                }

                // The spaces are stripped and then reinserted after every pair: "4142" becomes "41
                // 42 " and "414" becomes "41 4".
                for (int k = 2; (k <= s.Length); s = s.Insert(k, " "), k += 3);

                tb.Text = s;
                tb.CaretIndex = offset; 
            }
        }
        private void Edit_Click(object sender, RoutedEventArgs e)
        {
            var btn = sender as Button;
            if (null == btn) return;

            var vm = btn.DataContext as AutoPowerViewModel;
            if (null == vm) return;

            // The RS232 dialog edits the model's RS232Setup object directly; with Owner set, it
            // stays above this window.
            var setting = new RS232Settings(vm.RS232Setup);
            setting.Owner = this;
            setting.ShowDialog();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            var vm = this.DataContext as AutoPowerViewModel;
            if (null == vm) return;

            // A setup is created and filled only when it is missing; an existing one is left as it
            // is.
            if (null == vm.RS232Setup)
            {
                vm.RS232Setup = new RS232ViewModel();
                EventManager.Singleton.PostEvent(EventManager.EVENT_ID.EXECUTE_COMMAND, UI_CMD.LOAD_RS232_CONFIG, vm.RS232Setup);
            }
        }
    }
}
