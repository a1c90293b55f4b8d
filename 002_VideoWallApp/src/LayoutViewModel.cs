/*
 * Drives the layout editor: column and row choices from 1 to 15, the chosen grid size, rotation,
 * bezel values and a preview with one source tile per grid cell. Most settings are read from and
 * written to a shared layout model. When the model reports "RefreshPanel" or "RefreshBezel", the
 * tiles are rebuilt, or only their bezel is updated. Both updates are queued with BeginInvoke, so
 * the tile list and panel width change after the setter has returned.
 */
using Utility;
using System.Collections.ObjectModel;
using System.Windows;
using System.ComponentModel;

namespace VideoWallApp
{
    public class LayoutViewModel : BaseViewModel 
    {
        /// <summary>
        /// Starts from the model held by UnitModel, so anything else using that instance sees the
        /// same settings; the Model getter creates a private model only when it is null.
        /// </summary>
        private LayoutModel m_oModel = UnitModel.LayoutItem;
        public LayoutModel Model
        {
            get {
                if (m_oModel == null) m_oModel = new LayoutModel();
                return m_oModel;
            }
        }

        private ObservableCollection<int> m_obcColumnNum = new ObservableCollection<int>();
        public ObservableCollection<int> ColumnNum
        {
            get { return m_obcColumnNum; }
            set
            {
                if (m_obcColumnNum == value) return;
                m_obcColumnNum = value;
                OnPropertyChanged("ColumnNum");
            }
        }

        private ObservableCollection<int> m_obcRowNum = new ObservableCollection<int>();
        public ObservableCollection<int> RowNum
        {
            get { return m_obcRowNum; }
            set
            {
                if (m_obcRowNum == value) return;
                m_obcRowNum = value;
                OnPropertyChanged("RowNum");
            }
        }

        /// <summary>
        /// Recomputed on every rebuild from the column count and bezel; 646 is only the width shown
        /// before the first queued rebuild runs.
        /// </summary>
        private int m_nMaxPanelWidth = 646;
        public int MaxPanelWidth
        { 
            get { return m_nMaxPanelWidth; }
            set {
                if (m_nMaxPanelWidth == value) return;
                m_nMaxPanelWidth = value;
                OnPropertyChanged("MaxPanelWidth");
            }
        }

        private ObservableCollection<SrcItemViewModel> m_obcSrcItems = new ObservableCollection<SrcItemViewModel>();
        public ObservableCollection<SrcItemViewModel> SrcItems
        {
            get { return m_obcSrcItems; }
            set
            {
                if (m_obcSrcItems == value) return;
                m_obcSrcItems = value;
                OnPropertyChanged("SrcItems");
            }
        }

        /// <summary>
        /// There is no equality check, so setting even the same count rebuilds every tile.
        /// </summary>
        public int SelColumnNum
        {
            get { return Model.SelColumnNum; }
            set
            {
                Model.SelColumnNum = value;
                RefreshPanel();
            }
        }

        public int SelRowNum
        {
            get { return Model.SelRowNum; }
            set
            {
                Model.SelRowNum = value;
                RefreshPanel();
            }
        }

        public ROTATE_MODE RotateMode
        {
            get { return Model.RotateMode; }
            set { Model.RotateMode = value; }
        }

        /// <summary>
        /// Maps the rotation mode to degrees: CLOCKWISE gives 90, ANTI_CLOCKWISE gives -90, and
        /// NONE or any other value gives 0.
        /// </summary>
        public int RotateAngle
        {
            get {
                switch(RotateMode)
                {
                    case ROTATE_MODE.NONE: return 0;
                    case ROTATE_MODE.CLOCKWISE: return 90;
                    case ROTATE_MODE.ANTI_CLOCKWISE: return -90;
                    default: break;
                }
                return 0;
            }
        }

        public bool BezelEnabled
        {
            get { return Model.BezelEnabled; }
            set { Model.BezelEnabled = value; }
        }

        public int BezelH
        {
            get { return Model.BezelH; }
            set { Model.BezelH = value; }
        }

        public int BezelV
        {
            get { return Model.BezelV; }
            set { Model.BezelV = value; }
        }

        /// <summary>
        /// Bezel values are divided by 6 and rounded up, and the panel width allows a bezel on both
        /// sides of each 320-pixel column; for example BezelH 10 gives h = 2, and 3 columns give (2
        /// * 2 + 320) * 3 = 972.
        /// </summary>
        private void RefreshPanel()
        {
            Application.Current.Dispatcher.BeginInvoke(new System.Action(() => {
                SrcItems.Clear();
                double h = System.Math.Ceiling(BezelH / 6.0);
                double v = System.Math.Ceiling(BezelV / 6.0);
                MaxPanelWidth = (int)((h * 2 + 320) * SelColumnNum);
                // The list was cleared in this same callback, so j starts at 0 and tiles get
                // indexes 0 to columns * rows - 1; a 4 by 3 grid yields 12 tiles of 320 by 180.
                for (int i = SelColumnNum * SelRowNum, j = SrcItems.Count; j < i; j++)
                {
                    var item = new SrcItemViewModel(j);
                    item.Width = 320;
                    item.Height = 180;
                    item.SetBezel(h, v);
                    SrcItems.Add(item);  
                }
            }));
        }

        /// <summary>
        /// Uses the same width and bezel math as RefreshPanel but keeps the existing tiles, so the
        /// grid size is taken as unchanged.
        /// </summary>
        private void RefreshBezel()
        {
            Application.Current.Dispatcher.BeginInvoke(new System.Action(() => {
                double h = System.Math.Ceiling(BezelH / 6.0);
                double v = System.Math.Ceiling(BezelV / 6.0);
                MaxPanelWidth = (int)((h * 2 + 320) * SelColumnNum);
                foreach (var item in SrcItems)
                {
                    item.SetBezel(h, v);
                }
            }));
        }

        public  LayoutViewModel() 
        {
            Model.PropertyChanged += OnPropertyChanged;
            for (int i = 1; i <= 15; i++ )
            {
                ColumnNum.Add(i);
                RowNum.Add(i);
            }
            RefreshPanel();
        }

        /// <summary>
        /// Model events arrive here as well as this object's own; the two refresh names start an
        /// update, and every event, including those, is then passed to the base handler.
        /// </summary>
        protected override void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("RefreshPanel"))
            {
                RefreshPanel();
            }
            else if (e.PropertyName.Equals("RefreshBezel"))
            {
                RefreshBezel();
            }

            base.OnPropertyChanged(sender, e);
        }

        ~LayoutViewModel()
        {
            Model.PropertyChanged -= OnPropertyChanged;
        }

        /// <summary>
        /// A null parameter is ignored; otherwise its string form is given to the model as a quick
        /// selection.
        /// </summary>
        private RelayCommand m_oSelectionCommand = null;
        public RelayCommand SelectionCommand
        {
            get
            {
                if (m_oSelectionCommand == null)
                {
                    m_oSelectionCommand = new RelayCommand();
                    m_oSelectionCommand.CanExecuteAction = new System.Predicate<object>((obj) =>
                    {
                        return true;
                    });
                    m_oSelectionCommand.ExecuteAction = new System.Action<object>((obj) =>
                    {
                        if (obj == null) return;
                        Model.QuickSelection(obj.ToString());
                    });
                }
                return m_oSelectionCommand;
            }
        }

        /// <summary>
        /// Ignores its parameter and asks the model to apply the layout with SET_LAYOUT.
        /// </summary>
        private RelayCommand m_oSetCommand = null;
        public RelayCommand SetCommand
        {
            get
            {
                if (m_oSetCommand == null)
                {
                    m_oSetCommand = new RelayCommand();
                    m_oSetCommand.CanExecuteAction = new System.Predicate<object>((obj) =>
                    {
                        return true;
                    });
                    m_oSetCommand.ExecuteAction = new System.Action<object>((obj) =>
                    {
                        Model.OnCommandReceived(UI_CMD.SET_LAYOUT, null);
                    });
                }
                return m_oSetCommand;
            }
        }
    }
}
