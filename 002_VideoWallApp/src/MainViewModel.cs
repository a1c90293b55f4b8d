/*
 * Coordinates the main window. Connect, disconnect, select, delete and close commands come from
 * the selection view model. They build the list of unit view models, mark a master unit and switch
 * connections on or off. After a connect, a background worker polls about once a second until
 * every unit is ready, the tick budget runs out or it is cancelled, and it reconnects lagging
 * units a few times. IsProcessCompleted is fed by the worker's completion and the close command,
 * and it needs a finished connection check as well as the selection view model's own flag.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Collections.Specialized;
using System;
using System.Linq;

namespace VideoWallApp
{
    public class MainViewModel : Utility.ViewModel
    {
        /// <summary>
        /// Joins the running assembly's name and version with a space.
        /// </summary>
        public string Title
        {
            get
            {
                var assembly = Assembly.GetExecutingAssembly();
                string strName = assembly.GetName().Name;
                string strVersion = assembly.GetName().Version.ToString();
                return string.Format("{0} {1}", strName, strVersion);
            }
        }

        private SelectionViewModel m_vmConnectionItem = new SelectionViewModel();
        public SelectionViewModel ConnectionItem { get { return m_vmConnectionItem; } }
        
        private string m_strConnectionStatus = string.Empty;
        public string ConnectionStatus
        {
            get { return m_strConnectionStatus; }
            set
            {
                if (m_strConnectionStatus == value) return;
                m_strConnectionStatus = value;
                OnPropertyChanged("ConnectionStatus");
            }
        }

        public bool IsConnectionFinished
        {
            get;
            private set;
        }

        /// <summary>
        /// With 4 units of which 3 are connected, the status reads "4 Selected 3 Connected"; if
        /// either count is 0, the status says not ready and the flag is cleared.
        /// </summary>
        public void ConnectionFinished()
        {
            int nSelected = UnitItems.Count;
            var connected = UnitItems.Where(o => o.IsConnected);
            if (0 == nSelected || 0 == connected.Count())
            {
                ConnectionStatus = "Not ready, no unit is connected.";
                IsConnectionFinished = false;
            }
            else
            {
                ConnectionStatus = string.Format("{0} Selected {1} Connected", nSelected, connected.Count());
                IsConnectionFinished = true;
            }
            OnPropertyChanged("IsProcessCompleted");
        }

        /// <summary>
        /// Setting this changes only the selection view model's flag; reading stays false until
        /// ConnectionFinished has found a connected unit.
        /// </summary>
        public bool IsProcessCompleted
        {
            get
            {
                return IsConnectionFinished & ConnectionItem.IsProcessCompleted;
            }
            set
            {
                ConnectionItem.IsProcessCompleted = value;
                OnPropertyChanged("IsProcessCompleted");
            }
        }

        private bool m_bShowMask = false;
        public bool ShowMask
        {
            get { return m_bShowMask; }
            set
            {
                if (m_bShowMask == value) return;
                m_bShowMask = value;
                OnPropertyChanged("ShowMask");
            }
        }

        private LayoutViewModel m_vmLayoutItem = new LayoutViewModel();
        public LayoutViewModel LayoutItem { get { return m_vmLayoutItem; } }

        private ObservableCollection<UnitViewModel> m_obcUnitItems = new ObservableCollection<UnitViewModel>();
        public ObservableCollection<UnitViewModel> UnitItems
        {
            get { return m_obcUnitItems; }
            set
            {
                if (m_obcUnitItems == value) return;
                m_obcUnitItems = value;
                OnPropertyChanged("UnitItems");
            }
        }

        private UnitViewModel m_vmUnitItem;
        public UnitViewModel UnitItem
        {
            get { return m_vmUnitItem; }
            set
            {
                if (m_vmUnitItem == value) return;
                m_vmUnitItem = value;
                OnPropertyChanged("UnitItem");
            }
        }

        /// <summary>
        /// Checker ticks allowed per unit that is not ready, and the number of reconnect rounds the
        /// checker may spend.
        /// </summary>
        public static readonly int INIT_WAIT_TIMEOUT = 30;
        public static readonly int INIT_RETRY_TIMES = 3;
        private int m_nInitTimeout = INIT_WAIT_TIMEOUT;
        private int m_nRetryTimes = INIT_RETRY_TIMES;
        private BackgroundWorker m_bwChecker;
        /// <summary>
        /// Set by UninitBackgroundWorker to wake the checker from its one-second wait, so it sees
        /// cancellation at once.
        /// </summary>
        private AutoResetEvent m_evStopChecker = new AutoResetEvent(false);

        public MainViewModel()
        {   
            InitBackgroundWorker();

            m_vmConnectionItem.PostCommand += OnPostCommand;
            m_obcUnitItems.CollectionChanged += UnitItems_CollectionChanged;
        }

        /// <summary>
        /// An added unit becomes UnitItem (the last one when several are added together), and
        /// removed units are disposed here, so removing a unit from the list releases it.
        /// </summary>
        private void UnitItems_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (UnitViewModel item in e.NewItems)
                {
                    UnitItem = item;
                }
            }

            if (e.OldItems != null)
            {
                foreach (UnitViewModel item in e.OldItems)
                {
                    item.Dispose();
                }
            }
        }

        public void OnPostCommand(object sender, SEL_WIN_CMD cmd)
        {
            switch (cmd)
            {
                // The master is marked before the units connect, and the checker is started only
                // when it is idle, so repeated connects share one polling loop.
                case SEL_WIN_CMD.CONNECT:
                    SetMaster();

                    ConnectUnits(true);
                    if (!m_bwChecker.IsBusy)
                    {
                        m_bwChecker.RunWorkerAsync();
                    }
                    break;
                case SEL_WIN_CMD.DISCONNECT:
                    m_bwChecker.CancelAsync();
                    ConnectUnits(false);
                    break;
                // The sender is cast directly, so it must be the SelItemViewModel the command
                // refers to.
                case SEL_WIN_CMD.SELECT:
                case SEL_WIN_CMD.DELETE:
                    InitUnitItems(cmd, (SelItemViewModel)sender);
                    break;
                case SEL_WIN_CMD.CLOSE:
                    ConnectionFinished();
                    break;
                case SEL_WIN_CMD.REFRESH:
                    break;
                default: break;
            }
        }

        private void InitUnitItems(SEL_WIN_CMD cmd, SelItemViewModel item)
        {
            if (cmd == SEL_WIN_CMD.SELECT)
            {
                UnitItems.Add(new UnitViewModel(item.Model));
            }
            else if (SEL_WIN_CMD.DELETE == cmd)
            {
                // deleted is a deferred query that is evaluated again by each Count and ElementAt
                // call; going from the last match keeps i valid, e.g. with three matches i = 2
                // removes the third, then i = 1 removes the second.
                var deleted = UnitItems.Where(o => o.Model.DiscoveryItem != null && o.Model.DiscoveryItem.Content.Equals(item.Content));
                for (int i = deleted.Count() - 1; i >= 0; i--)
                {
                    var unit = deleted.ElementAt(i);
                    UnitItems.Remove(unit);
                }
            }
        }

        /// <summary>
        /// The selected unit with the lowest Id becomes master; first is null when nothing is
        /// selected.
        /// </summary>
        private void SetMaster()
        {
            // OrderBy is stable, so among equal Ids the earliest in selection order wins; only the
            // first unit whose discovery content matches is marked.
            var first = ConnectionItem.SelUnitItems.Select(o => new { Content = o.Content, Id = o.Id })
                          .OrderBy(o=> o.Id)
                          .FirstOrDefault();
            var master = UnitItems.Where(o => o.Model.DiscoveryItem != null && o.Model.DiscoveryItem.Content.Equals(first.Content));
            if (master.Count() > 0)
            {
                master.FirstOrDefault().Model.IsMaster = true;
            }
        }

        /// <summary>
        /// Each unit's state is set on a thread-pool task, so this returns before the units finish
        /// connecting or disconnecting; the budget is 30 ticks per unit not yet ready (2 such units
        /// give 60), and retries reset to 3.
        /// </summary>
        public void ConnectUnits(bool connection)
        {
            int nCount = 0;
            foreach (var item in UnitItems)
            {
                if (!item.IsReady)
                    nCount += 1;

                Task.Factory.StartNew(() =>
                {
                    item.IsConnected = connection;
                });
            }

            m_nInitTimeout = nCount * INIT_WAIT_TIMEOUT;
            m_nRetryTimes = INIT_RETRY_TIMES;
        }

        public void Dispose()
        {
            UninitBackgroundWorker();

            m_vmConnectionItem.Dispose();
            m_vmConnectionItem.PostCommand -= OnPostCommand;
            m_obcUnitItems.CollectionChanged -= UnitItems_CollectionChanged;
        }

        private void InitBackgroundWorker()
        {
            if (m_bwChecker != null) return;

            m_bwChecker = new BackgroundWorker();
            m_bwChecker.WorkerReportsProgress = true;
            m_bwChecker.WorkerSupportsCancellation = true;
            m_bwChecker.DoWork += new DoWorkEventHandler(Handler_DoWork);
            m_bwChecker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(Handler_RunWorkerCompleted);
        }

        /// <summary>
        /// Runs however the worker ends: all units ready, budget spent, cancelled, or no units at
        /// all.
        /// </summary>
        private void Handler_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            IsProcessCompleted = true;
        }

        private void Handler_DoWork(object sender, DoWorkEventArgs e)
        {
            if (m_bwChecker == null || e == null) return;
            // With no units the worker ends at once, and its completion still sets
            // IsProcessCompleted.
            if (UnitItems == null || 0 >= UnitItems.Count) return;

            IsProcessCompleted = false;
            while (true)
            {
                if (m_bwChecker == null || m_bwChecker.CancellationPending)
                {
                    e.Cancel = true;
                    break;
                }

                // The units are copied on the UI thread, which adds and removes them.
                var units = Application.Current.Dispatcher.Invoke(() => UnitItems.ToArray());
                var ready = units.Where(unit => unit.IsReady);
                // An empty snapshot also counts as all ready and ends the loop.
                if (ready.Count() == units.Length) break;

                m_evStopChecker.WaitOne(1000);
                // When the budget runs out, a timeout message is posted and the loop stops without
                // being marked cancelled.
                if (--m_nInitTimeout <= 0)
                {
                    EventManager.Singleton.PostEvent(EventManager.EVENT_ID.SHOW_MESSAGE, Message.INIT_TIMEOUT);
                    break;
                }

                // Every fifth tick spends one retry by switching IsConnected off and on for units
                // that are not ready; with a budget of 60 the retries fall at 55, 50 and 45, and
                // none after.
                if (m_nInitTimeout % 5 == 0)
                {
                    if (--m_nRetryTimes >= 0)
                    {
                        foreach (var item in units)
                        {
                            // ready is evaluated again here, so a unit that has become ready since
                            // the check above is skipped too.
                            if (ready.Contains(item) || null == item.Model) continue;
                            item.IsConnected = false;
                            item.IsConnected = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Cancels and wakes a running checker, then detaches and disposes it; DoWork tests
        /// m_bwChecker for null, so a loop still running ends on its next pass.
        /// </summary>
        private void UninitBackgroundWorker()
        {
            if (m_bwChecker == null) return;

            if (m_bwChecker.IsBusy)
            {
                m_bwChecker.CancelAsync();
                m_evStopChecker.Set();
            }

            m_bwChecker.DoWork -= new DoWorkEventHandler(Handler_DoWork);
            m_bwChecker.RunWorkerCompleted -= new RunWorkerCompletedEventHandler(Handler_RunWorkerCompleted);
            m_bwChecker.Dispose();
            m_bwChecker = null;
        }
    } 
}
