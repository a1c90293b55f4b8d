/*
 * Shows a detail dialog for one selected item. It edits the item's discovery record through a
 * NetworkModel, while Save and Reboot go to the SelItemViewModel itself. Both actions are refused
 * while the unit is connected; instead, a DISCONNECT_UNIT message is posted through EventManager.
 */
using System.Windows;

namespace VideoWallApp
{
    /// <summary>
    /// Interaction logic for DetailWindow.xaml
    /// </summary>
    public partial class DetailWindow : Window
    {
        private SelItemViewModel m_vmDetail;
        public DetailWindow(SelItemViewModel vm)
        {
            InitializeComponent();

            // Data
            if (vm == null)
            {
                // A null view model is replaced by one over an empty DetailModel, so the data
                // context and the buttons both have something to work on.
                vm = new SelItemViewModel(new DetailModel());
            }
            m_vmDetail = vm;

            this.DataContext = new NetworkModel(vm.DetailInfo);
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            if (m_vmDetail == null)
            {
                return;
            }

            if (m_vmDetail.IsConnected)
            {
                EventManager.Singleton.PostEvent(EventManager.EVENT_ID.SHOW_MESSAGE, Message.DISCONNECT_UNIT);
                return;
            }

            // Save
            m_vmDetail.Handle(SEL_ITEM_CMD.SAVE);
        }

        private void Reboot_Click(object sender, RoutedEventArgs e)
        {
            if (m_vmDetail == null)
            {
                return;
            }

            if (m_vmDetail.IsConnected)
            {
                EventManager.Singleton.PostEvent(EventManager.EVENT_ID.SHOW_MESSAGE, Message.DISCONNECT_UNIT);
                return;
            }

            // Reboot
            m_vmDetail.Handle(SEL_ITEM_CMD.REBOOT);
        }
    }
}
