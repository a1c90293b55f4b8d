/*
 * Shows RS232 settings bound to the given view model, or a new default one if null.
 */
using System.Windows;

namespace VideoWallApp
{
    public partial class RS232Settings : Window
    {
        public RS232Settings(RS232ViewModel vm)
        {
            InitializeComponent();

            if (vm == null) vm = new RS232ViewModel();
            this.DataContext = vm;
        }
    }
}
