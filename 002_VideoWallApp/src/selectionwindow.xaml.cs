/*
 * Code-behind for the unit selection window, bound to the given SelectionViewModel or to a new one
 * when null. Each handler gets its view model from the sender's DataContext and quietly returns if
 * the sender or context is of another type. Window-wide buttons send commands to the selection
 * view model, while row buttons act on that row's SelItemViewModel.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace VideoWallApp
{
    /// <summary>
    /// Interaction logic for SelectionWindow.xaml
    /// </summary>
    public partial class SelectionWindow : Window
    {
        public SelectionWindow(SelectionViewModel vm)
        {
            InitializeComponent();

            if (vm == null) vm = new SelectionViewModel();
            this.DataContext = vm;
        }

        private void ListView_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var l = sender as ListView;
            if (l == null) return;
            var vm = l.DataContext as SelectionViewModel;
            if (vm == null) return;
            // SelectedIndex is -1 when no row is selected, and it is passed on unchanged.
            vm.SelectUnit(l.SelectedIndex);
        }

        private void Settings_Click(object sender, RoutedEventArgs e)
        {
            var b = sender as Button;
            if (b == null) return;
            var vm = b.DataContext as SelectionViewModel;
            if (vm == null) return;
            // The settings button sends DISCONNECT to the selection view model.
            vm.ExecuteCommand(SEL_WIN_CMD.DISCONNECT);
        }

        private void Info_Click(object sender, RoutedEventArgs e)
        {
            var b = sender as Button;
            if (b == null) return;
            var model = b.DataContext as SelItemViewModel;
            if (model == null) return;
            // Details open as a modal dialog owned by this window, so this handler waits until
            // that dialog closes.
            new DetailWindow( model) { Owner = this }.ShowDialog();
        }

        private void DeleteClick(object sender, RoutedEventArgs e)
        {
            var b = sender as Button;
            if (b == null) return;
            var model = b.DataContext as SelItemViewModel;
            if (model == null) return;
            model.Handle(SEL_ITEM_CMD.DELETE);
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            var b = sender as Button;
            if (b == null) return;
            var vm = b.DataContext as SelectionViewModel;
            if (vm == null) return;
            // CLOSE is issued first, and the window closes after it.
            vm.ExecuteCommand(SEL_WIN_CMD.CLOSE);
            this.Close();
        }
    }
}
