/*
 * Holds the selected video-wall grid size (columns by rows), the rotation mode and the horizontal
 * and vertical bezel gaps, raising change notifications through OnPropertyChanged. Each setter
 * returns early when the value is unchanged, so no notification fires for repeated assignments.
 * Changing RotateMode also notifies "RotateAngle", and changing either bezel notifies
 * "RefreshBezel", so listeners can redraw from one event. QuickSelection sets the grid from text
 * such as "4x3" and then raises "RefreshPanel".
 */
namespace VideoWallApp
{
    using System.Linq;

    public class LayoutModel : BaseModel
    {
        private int m_nSelColumnNum = 1;
        public int SelColumnNum
        {
            get { return m_nSelColumnNum; }
            set
            {
                if (m_nSelColumnNum == value) return;

                m_nSelColumnNum = value;

                OnPropertyChanged("SelColumnNum");
            }
        }

        private int m_nSelRowNum = 1;
        public int SelRowNum
        {
            get { return m_nSelRowNum; }
            set
            {
                if (m_nSelRowNum == value) return;

                m_nSelRowNum = value;

                OnPropertyChanged("SelRowNum");
            }
        }

        private ROTATE_MODE m_eRotateMode;
        public ROTATE_MODE RotateMode
        {
            get { return m_eRotateMode; }
            set
            {
                if (m_eRotateMode == value) return;

                m_eRotateMode = value;

                // "RotateAngle" is raised with the mode so anything bound to the angle refreshes
                // when the mode changes.
                OnPropertyChanged("RotateMode");
                OnPropertyChanged("RotateAngle");
            }
        }

        private bool m_bBezelEnabled = false;
        public bool BezelEnabled
        {
            get { return m_bBezelEnabled; }
            set
            {
                if (m_bBezelEnabled == value) return;

                m_bBezelEnabled = value;

                OnPropertyChanged("BezelEnabled");
            }
        }

        private int m_nBezelH = 0;
        public int BezelH
        {
            get { return m_nBezelH; }
            set
            {
                // The equality test runs on the unclamped value, so assigning 70 while already at
                // 50 still stores 50 and raises both notifications.
                if( m_nBezelH == value)
                {
                    return;
                }
                else
                {
                    // Values are clamped to the range 0 to 50, so -5 is stored as 0 and 80 as 50.
                    if (value < 0)
					{
						value = 0;
					}
					else if (value > 50)
					{
						value = 50;
					}
                    m_nBezelH = value;

                    OnPropertyChanged("BezelH");
                    OnPropertyChanged("RefreshBezel");
                }
            }
        }

        private int m_nBezelV = 0;
        public int BezelV
        {
            get { return m_nBezelV; }
            set
            {
                if (m_nBezelV == value)
                {
                    return;
                }
                else
                {
                    // Uses the same 0 to 50 clamp as BezelH.
                    if (value < 0)
					{
						value = 0;
					}
					else if (value > 50)
					{
						value = 50;
					}
                    m_nBezelV = value;

                    OnPropertyChanged("BezelV");
                    OnPropertyChanged("RefreshBezel");
                }
            }
        }

        public void QuickSelection(string selection)
        {
            // Splits only on lowercase 'x', so "4X3" yields one part and the method returns
            // without changing anything.
            string[] matchedItems = selection.Split('x');
            if (matchedItems.Length != 2) return;

            int nTemp = SelColumnNum;
            // "4x3" sets 4 columns; if a part fails to parse, such as the empty right side of
            // "4x", that dimension keeps its current value.
            if (int.TryParse(matchedItems.First(), out nTemp))
            {
                SelColumnNum = nTemp;
            }

            nTemp = SelRowNum;
            if (int.TryParse(matchedItems.Last(), out nTemp))
            {
                SelRowNum = nTemp;
            }

            // Raised whenever the text had two parts, even if neither parsed.
            OnPropertyChanged("RefreshPanel");
        }
    }
}
