/*
 * Manages a unit picker with two lists. AllUnitItems holds candidates found from serial port names
 * and network discovery replies. SelUnitItems holds the chosen units, each with a small positive
 * Id. ButtonCommand feeds ExecuteCommand, which either edits the lists itself or passes the
 * command to PostCommand listeners. OnCollectionChanged watches both lists: it tracks the last
 * added item as UnitItem, wires item commands for selected units, and reports SELECT and DELETE.
 * The constructor starts discovery and a refresh, and list updates from refresh or discovery run
 * on the UI dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using DiscoveryLib;
using Utility;
using System.Windows;

namespace VideoWallApp
{
    public class SelectionViewModel : BaseViewModel
    {
        #region [Public Fields]
        /// <summary>
        /// Static, so a change through MaxUnitSelection on any instance applies to every instance.
        /// </summary>
        public static int MaxSelection = 57;

        private ObservableCollection<SelItemViewModel> m_obcAllUnitItems = new ObservableCollection<SelItemViewModel>();
        public int MaxUnitSelection { get { return MaxSelection; } set { if (MaxSelection == value) return; MaxSelection = value; OnPropertyChanged("MaxUnitSelection"); } }
        public ObservableCollection<SelItemViewModel> AllUnitItems { get { return m_obcAllUnitItems; } set { if (m_obcAllUnitItems == value) return; m_obcAllUnitItems = value; OnPropertyChanged("AllUnitItems"); } }
        private ObservableCollection<SelItemViewModel> m_obcSelUnitItems = new ObservableCollection<SelItemViewModel>();
        public ObservableCollection<SelItemViewModel> SelUnitItems { get { return m_obcSelUnitItems; } set { if (m_obcSelUnitItems == value) return; m_obcSelUnitItems = value; OnPropertyChanged("SelUnitItems"); } }

        private SelItemViewModel m_vmUnitItem;
        /// <summary>
        /// Target of ORDER_UP and ORDER_DOWN; OnCollectionChanged also sets it to each item added
        /// to either list.
        /// </summary>
        public SelItemViewModel UnitItem { get { return m_vmUnitItem; } set { if (m_vmUnitItem == value) return; m_vmUnitItem = value; OnPropertyChanged("UnitItem"); } }

        private bool m_bIsProcessCompleted = true;
        public bool IsProcessCompleted { get { return m_bIsProcessCompleted; } set { if (m_bIsProcessCompleted == value) return; m_bIsProcessCompleted = value; OnPropertyChanged("IsProcessCompleted"); } }
        #endregion

        #region [Internal Fields]
        /// <summary>
        /// Runs commands raised by an item; HandleMe is attached once, while the item sits in
        /// SelUnitItems, whose rows raise the commands.
        /// </summary>
        private void HandleItem(object sender, ValueArgs<SEL_ITEM_CMD> e)
        {
            var item = sender as SelItemViewModel;
            if (item == null || e == null) return;
            switch (e.Value)
            {
                case SEL_ITEM_CMD.SAVE:
                    // SAVE and REBOOT address the unit by its DetailInfo.cMAC through the
                    // discovery controller.
                    m_oCtrl.SaveRequest(item.DetailInfo.cMAC, item.DetailInfo);
                    break;
                case SEL_ITEM_CMD.REBOOT:
                    m_oCtrl.RebootRequest(item.DetailInfo.cMAC);
                    break;
                case SEL_ITEM_CMD.DELETE:
                    // Removing the item makes OnCollectionChanged detach this handler and post
                    // DELETE.
                    if (SelUnitItems.Contains(item)) SelUnitItems.Remove(item);
                    break;
            }
        }
        private void DeleteItem(object sender, EventArgs e)
        {
            var item = sender as SelItemViewModel;
            if (item == null) return;
            if (SelUnitItems.Contains(item)) SelUnitItems.Remove(item);
        }
        #endregion

        #region [Command Section]
        private RelayCommand m_oButtonCommand;
        public RelayCommand ButtonCommand
        {
            get
            {
                if (m_oButtonCommand == null)
                {
                    m_oButtonCommand = new RelayCommand();
                    m_oButtonCommand.CanExecuteAction = obj => { return true; };
                    m_oButtonCommand.ExecuteAction = obj =>
                    {
                        // Only an argument whose exact runtime type is SEL_WIN_CMD is handled;
                        // anything else is ignored.
                        if (obj == null) return;
                        if (typeof(SEL_WIN_CMD) == obj.GetType()) { ExecuteCommand((SEL_WIN_CMD)obj); return; }
                    };
                }
                return m_oButtonCommand;
            }
        }

        public PostHandler<SEL_WIN_CMD> PostCommand;
        public void ExecuteCommand(SEL_WIN_CMD cmd)
        {
            switch (cmd)
            {
                case SEL_WIN_CMD.SELECT:
                    SelectUnits();
                    break;
                case SEL_WIN_CMD.REFRESH:
                    // REFRESH and CLEAR post DISCONNECT first, so listeners are told before the
                    // lists are emptied.
                    ExecuteCommand(SEL_WIN_CMD.DISCONNECT);
                    RefreshUnits();
                    break;
                case SEL_WIN_CMD.CONNECT:
                    OnPostCommand(this, SEL_WIN_CMD.CONNECT);
                    break;
                case SEL_WIN_CMD.DISCONNECT:
                    OnPostCommand(this, SEL_WIN_CMD.DISCONNECT);
                    break;
                case SEL_WIN_CMD.ORDER_UP:
                    OrderUnit(-1);
                    break;
                case SEL_WIN_CMD.ORDER_DOWN:
                    OrderUnit(+1);
                    break;
                case SEL_WIN_CMD.ARRANGE:
                    ArrangeUnits();
                    break;
                case SEL_WIN_CMD.CLEAR:
                    ExecuteCommand(SEL_WIN_CMD.DISCONNECT);
                    ClearUnits(SelUnitItems);
                    break;
                case SEL_WIN_CMD.CLOSE:
                    OnPostCommand(this, SEL_WIN_CMD.CLOSE);
                    break;
                case SEL_WIN_CMD.DELETE:
                    break;
            }
        }
        /// <summary>
        /// Adds each checked candidate; the same instance then sits in both lists. Each duplicate
        /// or over-limit item posts its own error.
        /// </summary>
        private void SelectUnits()
        {
            foreach (var item in this.AllUnitItems)
            {
                if (item.IsSelected) this.SelectUnit(item);
            }
        }
        public void SelectUnit(int index)
        {
            // An out-of-range index is ignored without a message.
            if (index < 0 || index >= this.AllUnitItems.Count) return;
            var item = this.AllUnitItems[index];
            this.SelectUnit(item);
        }
        private bool SelectUnit(SelItemViewModel item)
        {
            // The duplicate check comes before the capacity check, so reselecting an item in a
            // full list reports UNIT_ALREADY_SELECTED. The Id is set before Add, so collection
            // listeners and SELECT receivers already see it.
            if (this.SelUnitItems.Contains(item)) { PostErrorMessage(Message.UNIT_ALREADY_SELECTED); return false; }
            if (this.SelUnitItems.Count >= MaxUnitSelection) { PostErrorMessage(Message.UNIT_OUT_OF_RANGE); return false; }
            item.IsSelected = false;
            item.Id = GenerateId();
            this.SelUnitItems.Add(item);
            return true;
        }
        /// <summary>
        /// Returns the smallest positive Id not in use, so with Ids {1,2,4} the next is 3; Ids
        /// freed by removal are reused.
        /// </summary>
        private int GenerateId()
        {
            int i = 1;
            // The query is lazy and rescans the list on every loop test.
            var ids = from o in this.SelUnitItems select o.Id;
            while (ids.Contains(i))
            {
                i++;
            }
            return i;
        }
        /// <summary>
        /// Moves UnitItem one place and rewrites both Ids from their new 1-based positions: with
        /// UnitItem at index 2 and offset -1, dst is 1, the neighbour gets Id 3 and UnitItem gets
        /// Id 2. A move past either end or an unselected UnitItem does nothing.
        /// </summary>
        private void OrderUnit(int offset)
        {
            int src = this.SelUnitItems.IndexOf(this.UnitItem);
            if (src < 0) return;
            int dst = src + offset;
            if (dst < 0 || dst >= this.SelUnitItems.Count) return;
            this.SelUnitItems[dst].Id = src + 1;
            this.UnitItem.Id = dst + 1;
            // Move raises a Move event, which OnCollectionChanged ignores.
            this.SelUnitItems.Move(src, dst);
        }
        private void RefreshUnits()
        {
            // Queued rather than run inline, so it runs after the caller returns; the
            // constructor's refresh happens later.
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                ClearUnits(this.AllUnitItems);
                ClearUnits(this.SelUnitItems);
                var units = ComPortHelper.GetPortNames();
                foreach (var item in units)
                {
                    // Only port names containing "COM", in any case, become candidates.
                    if (!item.ToUpper().Contains("COM")) continue;
                    this.AllUnitItems.Add(new SelItemViewModel(item));
                }
                // Network units arrive afterwards through OnDiscoveryChanged.
                m_oCtrl.DiscoveryRequest();
            }));
        }
        /// <summary>
        /// Removes items one at a time from the end instead of calling Clear, because Clear raises
        /// Reset without OldItems, and OnCollectionChanged needs OldItems to detach handlers, reset
        /// IsConnected and post DELETE.
        /// </summary>
        private void ClearUnits(ObservableCollection<SelItemViewModel> collection)
        {
            for(int i = collection.Count - 1; i >= 0; i--)
            {
                collection.RemoveAt(i);
            }
        }
        private void ArrangeUnits()
        {
            // The list is replaced, not resorted in place: the new collection is built without Add
            // events, so handlers attached earlier stay, and the watcher moves from the old
            // collection to the new one. The setter raises SelUnitItems so bindings switch.
            var units = from item in SelUnitItems orderby item.Id select item;
            this.SelUnitItems.CollectionChanged -= OnCollectionChanged;
            SelUnitItems = new ObservableCollection<SelItemViewModel>(units);
            this.SelUnitItems.CollectionChanged += OnCollectionChanged;
        }

        public bool CheckIdConflict()
        {
            var ids = from o in this.SelUnitItems select o.Id;
            foreach (var id in ids)
            {
                // SingleOrDefault throws InvalidOperationException when two items share the Id,
                // for example Ids {1,2,2}; that is reported as a conflict and returns true at the
                // first duplicate.
                try { this.SelUnitItems.SingleOrDefault(o => { return o.Id.Equals(id); }); }
                catch (Exception) { PostErrorMessage(Message.ID_CONFLICT); return true; }
            }
            return false;
        }
        #endregion

        #region [Event Section]
        private void PostErrorMessage(string msg)
        {
            EventManager.Singleton.PostEvent(EventManager.EVENT_ID.SHOW_MESSAGE, msg);
        }
        private void OnPostCommand(object sender, SEL_WIN_CMD cmd)
        {
            if (this.PostCommand != null) this.PostCommand(sender, cmd);
        }
        #endregion

        #region [Constructor]
        DiscoveryLib.Discovery m_oCtrl;
        public SelectionViewModel()
        {
            m_oCtrl = new Discovery();
            m_oCtrl.DiscoveryChanged += OnDiscoveryChanged;
            m_oCtrl.Connect();
            this.AllUnitItems.CollectionChanged += OnCollectionChanged;
            this.SelUnitItems.CollectionChanged += OnCollectionChanged;
            RefreshUnits();
        }
        private void OnDiscoveryChanged(object sender, DiscoveryLib.DiscoveryInfo info)
        {
            // Runs on the UI dispatcher before touching the bound list. A reply is added only if
            // no candidate's Tag already equals its MAC, so repeated replies do not duplicate
            // entries.
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (!info.sProductID.Equals("4038")) return;
                var items = from o in this.AllUnitItems where o.Tag != null && o.Tag.Equals(info.sMacAddr) select o;
                if (items.Count() == 0) this.AllUnitItems.Add(new SelItemViewModel(info));
            }));
        }
        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // A move carries its item as both new and old; the item stays selected.
            if (e.Action == NotifyCollectionChangedAction.Move) return;
            if (e.NewItems != null)
            {
                foreach (SelItemViewModel item in e.NewItems)
                {
                    // Only selected units get the command handler, but UnitItem follows the newest
                    // item of either list.
                    if (sender.Equals(SelUnitItems)) item.HandleMe += this.HandleItem;
                    this.UnitItem = item;
                    if (sender.Equals(SelUnitItems)) OnPostCommand(item, SEL_WIN_CMD.SELECT);
                }
            }
            if (e.OldItems != null)
            {
                foreach (SelItemViewModel item in e.OldItems)
                {
                    // Runs for removals from either list; since one instance can be in both,
                    // clearing AllUnitItems also marks a selected unit as disconnected.
                    item.HandleMe -= this.HandleItem;
                    item.IsConnected = false;
                    if (sender.Equals(this.SelUnitItems)) OnPostCommand(item, SEL_WIN_CMD.DELETE);
                }
            }
        }
        public void Dispose()
        {
            // Discovery is stopped before the lists are emptied, so removals are still reported
            // through OnCollectionChanged before it is unhooked.
            m_oCtrl.Disconnect();
            m_oCtrl.DiscoveryChanged -= OnDiscoveryChanged;
            m_oCtrl.Dispose();
            m_oCtrl = null;
            ClearUnits(AllUnitItems);
            ClearUnits(SelUnitItems);
            this.SelUnitItems.CollectionChanged -= OnCollectionChanged;
            this.AllUnitItems.CollectionChanged -= OnCollectionChanged;
        }
        #endregion
    }
}
