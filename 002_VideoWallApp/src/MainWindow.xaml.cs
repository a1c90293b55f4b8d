/*
 * Main window of the video wall tool: it sets MainViewModel as the binding source and, in the
 * constructor, subscribes four handlers to the shared EventManager, which OnClosed removes again.
 * Event payloads arrive as ValueArgs<object[]>. Commands are routed to the model of every selected
 * unit, warnings are shown on the UI thread, and mask requests are counted so that nested callers
 * share a single overlay. The click handlers take the affected unit from the sender's DataContext
 * and open modal editors for it, set its firmware file or save all items. Ctrl+Alt+D opens a debug
 * window, or brings the open one to the front.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Utility;

namespace VideoWallApp
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        MainViewModel m_vmMain = new MainViewModel();
        /// <summary>
        /// Nesting depth of SHOW_MASK requests; the overlay changes only when this crosses zero.
        /// </summary>
        int m_nMaskCount;
        /// <summary>
        /// Stays null until the first Ctrl+Alt+D; later presses reuse it while it is visible.
        /// </summary>
        DebugWindow m_dlgDebug;

        public MainWindow()
        {
            InitializeComponent();

            this.DataContext = m_vmMain;

            // Each registration is paired with an UnRegEvent in OnClosed that passes the same
            // handler.
            EventManager.Singleton.RegEvent(EventManager.EVENT_ID.SHOW_MESSAGE, ShowMessage);
            EventManager.Singleton.RegEvent(EventManager.EVENT_ID.SHOW_MASK, ShowMask);
            EventManager.Singleton.RegEvent(EventManager.EVENT_ID.EXECUTE_COMMAND, ExecuteCommand);
            EventManager.Singleton.RegEvent(EventManager.EVENT_ID.UPDATE_STATE, UpdateState);
        }

        protected override void OnClosed(EventArgs e)
        {
            EventManager.Singleton.UnRegEvent(EventManager.EVENT_ID.SHOW_MESSAGE, ShowMessage);
            EventManager.Singleton.UnRegEvent(EventManager.EVENT_ID.SHOW_MASK, ShowMask);
            EventManager.Singleton.UnRegEvent(EventManager.EVENT_ID.EXECUTE_COMMAND, ExecuteCommand);
            EventManager.Singleton.UnRegEvent(EventManager.EVENT_ID.UPDATE_STATE, UpdateState);

            // Disposed only after the handlers are removed; m_dlgDebug may never have been
            // created, hence the null-conditional close.
            m_vmMain.Dispose();
            m_dlgDebug?.Close();

            base.OnClosed(e);
        }

        //===================================================================
        //= MainWindow
        //===================================================================
        public void ExecuteCommand(object sender, EventArgs e)
        {
            if (null == e)
            {
                return;
            }

            // Payload layout: [0] is a command enum and [1] is its argument. Arrays with fewer
            // than two elements are ignored.
            ValueArgs<object[]> ea = (ValueArgs<object[]>)e;
            if (2 > ea.Value.Length)
            {
                return;
            }

            Enum eCmd = (Enum)ea.Value[0];
            // Casting a null element to Enum yields null, so a missing command stops here.
            if (null == eCmd)
            {
                return;
            }

            // Only units that are selected and have a model receive the command, and each of them
            // gets the same argument.
            foreach (UnitViewModel vmUnit in m_vmMain.UnitItems)
            {
                if (vmUnit.IsSelected && null != vmUnit.Model)
                {
                    // DEBUG_ON sends the argument as a raw string through SendCommand. Any other
                    // UI_CMD goes to OnCommandReceived, and an enum of any other type is treated
                    // as a value change.
                    if (eCmd.GetType() == typeof(UI_CMD))
                    {
                        if (UI_CMD.DEBUG_ON == (UI_CMD)eCmd)
                        {
                            vmUnit.Model.SendCommand((string)ea.Value[1]);
                        }
                        else
                        {
                            vmUnit.Model.OnCommandReceived(eCmd, ea.Value[1]);
                        }
                    }
                    else
                    {
                        vmUnit.Model.OnValueChanged(eCmd, ea.Value[1]);
                    }
                }
            }
        }

        public void UpdateState(object sender, EventArgs e)
        {
            ValueArgs<object[]> ea = (ValueArgs<object[]>)e;
            if (2 > ea.Value.Length)
            {
                return;
            }

            Enum eCmd = (Enum)ea.Value[0];
            // Equals on boxed enums compares both type and value, so only these two UI_CMD members
            // end the pending connection.
            if (eCmd.Equals(UI_CMD.CONNECT) || eCmd.Equals(UI_CMD.DISCONNECT))
            {
                m_vmMain.ConnectionFinished();
            }
        }

        public void ShowMessage(object sender, EventArgs e)
        {
            ValueArgs<object[]> args = (ValueArgs<object[]>)e;
            // Joins every payload element with spaces; for example { "Timeout", 3 } becomes
            // "Timeout 3".
            string szMessage = string.Join(" ", args.Value);

            ShowMessage(sender, szMessage);
        }

        public void ShowMessage(object sender, string message)
        {
            // Invoke marshals to the UI thread, so the event can be raised from any thread; the
            // caller blocks until the box is closed.
            Dispatcher.Invoke(new Action(() =>
            {
                System.Windows.MessageBox.Show(this, message, "Warning", MessageBoxButton.OK);
            }));
        }

        public void ShowMask(object sender, EventArgs e)
        {
            // Trace: show, show, hide, hide moves the count 0→1 (overlay set), 1→2 (skip), 2→1
            // (skip), 1→0 (overlay cleared). An extra hide drives the count below zero and sets
            // false again.
            bool bShow = Convert.ToBoolean(((ValueArgs<object[]>)e).Value[0]);
            if (bShow)
            {
                if (m_nMaskCount++ > 0)
                {
                    return;
                }
            }
            else
            {
                if (--m_nMaskCount > 0)
                {
                    return;
                }
            }

            m_vmMain.ShowMask = bShow;
        }

        private void ShowDebugWindow()
        {
            // A closed window is no longer visible, so a fresh one replaces it instead of being
            // activated.
            if (null != m_dlgDebug && m_dlgDebug.IsVisible)
            {
                m_dlgDebug.Activate();
                return;
            }

            m_dlgDebug = new DebugWindow(DebugWindow.DebugInfo);
            // Aligns the debug window's bottom-right corner with this window's bottom-right
            // corner.
            m_dlgDebug.Left = Left + Width - m_dlgDebug.Width;
            m_dlgDebug.Top = Top + Height - m_dlgDebug.Height;
            m_dlgDebug.Show();
        }

        //===================================================================
        //= Event
        //===================================================================
        private void Connection_Click(object sender, RoutedEventArgs e)
        {
            // Modal, and owned by this window so that it stays in front of it.
            new SelectionWindow(m_vmMain.ConnectionItem) { Owner = this }.ShowDialog();
        }

        private void EDIDEdit_Click(object sender, RoutedEventArgs e)
        {
            Button btnSender = sender as Button;
            if (null == btnSender)
            {
                return;
            }

            // The unit comes from the button's DataContext; buttons bound to anything else do
            // nothing.
            UnitViewModel vmUnit = btnSender.DataContext as UnitViewModel;
            if (null == vmUnit)
            {
                return;
            }

            new CustomEDIDSettings(vmUnit.CustomEDIDSetup) { Owner = this }.ShowDialog();
        }

        private void AutoPowerEdit_Click(object sender, RoutedEventArgs e)
        {
            Button btnSender = sender as Button;
            if (null == btnSender)
            {
                return;
            }

            UnitViewModel vmUnit = btnSender.DataContext as UnitViewModel;
            if (null == vmUnit)
            {
                return;
            }

            new AutoPowerSettings(vmUnit.AutoPowerSetup) { Owner = this }.ShowDialog();
        }

        /// <summary>
        /// Handles both ends of a slider drag: while it lasts the unit only keeps the last value,
        /// and that value is posted when it ends.
        /// </summary>
        private void Slider_Drag(object sender, RoutedEventArgs e)
        {
            Slider sldSender = sender as Slider;
            if (null == sldSender)
            {
                return;
            }

            UnitViewModel vmUnit = sldSender.DataContext as UnitViewModel;
            if (null == vmUnit)
            {
                return;
            }

            // The flag is true only for DragCompletedEvent; any other routed event, such as the
            // drag start, passes false.
            vmUnit.CanExecuteCommand.Execute(e.RoutedEvent == Thumb.DragCompletedEvent);
        }

        private void FwFileBrowse_Click(object sender, RoutedEventArgs e)
        {
            Button btnSender = sender as Button;
            if (null == btnSender)
            {
                return;
            }

            UnitViewModel vmUnit = btnSender.DataContext as UnitViewModel;
            if (null == vmUnit)
            {
                return;
            }

            // Uses the WinForms dialog; FwFile changes only when the user confirms with OK.
            System.Windows.Forms.OpenFileDialog ofd = new System.Windows.Forms.OpenFileDialog();
            if (System.Windows.Forms.DialogResult.OK == ofd.ShowDialog())
            {
                vmUnit.FwFile = ofd.FileName;
            }
        }

        private void InputSaveAll_Click(object sender, RoutedEventArgs e)
        {
            // Runs SaveCommand with a null parameter on every input item of every unit, selected
            // or not.
            foreach (var vmItems in m_vmMain.UnitItems.Select(o => o.InputItems))
            {
                foreach (InputItemViewModel item in vmItems)
                {
                    item.SaveCommand.Execute(null);
                }
            }
        }

        private void OutputSaveAll_Click(object sender, RoutedEventArgs e)
        {
            foreach (var vmItems in m_vmMain.UnitItems.Select(o => o.OutputItems))
            {
                foreach (OutputItemViewModel item in vmItems)
                {
                    item.SaveCommand.Execute(null);
                }
            }
        }

        private void TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            TextBox txtSender = sender as TextBox;
            if (null == txtSender)
            {
                return;
            }

            // Return pushes the text to the bound source right away. Keys outside D0–D9 and
            // NumPad0–NumPad9 are swallowed, except Left, Right, Back and Delete, which stay
            // usable for editing.
            if (Key.Return == e.Key)
            {
                txtSender.GetBindingExpression(TextBox.TextProperty).UpdateSource();
            }
            else if (Key.D0 > e.Key || Key.D9 < e.Key)
            {
                if (Key.NumPad0 > e.Key || Key.NumPad9 < e.Key)
                {
                    if (Key.Left != e.Key && Key.Right != e.Key && Key.Back != e.Key && Key.Delete != e.Key)
                    {
                        e.Handled = true;
                    }
                }
            }
        }

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Both Control and Alt must be held; other modifiers held at the same time do not
            // block it.
            if (0 != (Keyboard.Modifiers & ModifierKeys.Control)
                && 0 != (Keyboard.Modifiers & ModifierKeys.Alt)
                && Key.D == e.Key)
            {
                ShowDebugWindow();
            }
        }
    }
}
