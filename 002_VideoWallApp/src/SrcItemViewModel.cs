/*
 * Models one source cell of the wall: a display name and a border colour derived from its Id, and
 * a size reported with its border thickness included. SetBezel rewrites each side of the border
 * from a bezel value and marks every side whose bezel is zero or less with a 1 in DotThickness.
 * Because SetBezel changes the backing Thickness fields directly instead of using the property
 * setters, it raises the DotThickness, BorderThickness, Width and Height notifications itself, so
 * bound views pick up the new border and the sizes that depend on it.
 */
namespace VideoWallApp
{
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Media;

    public class SrcItemViewModel : BaseViewModel
    {
        public int Id { get; private set; }
        public string ItemName
        {
            get
            {
                // Negative Ids get an empty name.
                if (Id < 0) return string.Empty;

                // The name is the group number, then a letter from 'A' (0x41) to 'D' for the
                // position within a group of four; Id 9 gives 9/4 = 2 and 9%4 = 1, so "2-B".
                byte[] byLetter = { (byte)((Id % 4) + 0x41) };
                string strLetter = System.Text.Encoding.ASCII.GetString(byLetter);
                return string.Format("{0}-{1}", (Id / 4), strLetter);
            }
        }

        private int m_nWidth = 160;
        public int RealWidth { get { return m_nWidth; } }
        public int Width
        {
            // Adds the left and right borders to the inner width: by default 160 + 6 + 6 = 172.
            // The setter stores its value as the inner width, so reading Width back adds the
            // borders again.
            get { return m_nWidth + (int)BorderThickness.Left + (int)BorderThickness.Right; }
            set
            {
                if (m_nWidth == value) return;
                m_nWidth = value;
                OnPropertyChanged("Width");
            }
        }

        private int m_nHeight = 90;
        public int RealHeight { get { return m_nHeight; } }
        public int Height
        {
            // Same rule as Width: by default 90 + 6 + 6 = 102.
            get { return m_nHeight + (int)BorderThickness.Top + (int)BorderThickness.Bottom; }
            set
            {
                if (m_nHeight == value) return;
                m_nHeight = value;
                OnPropertyChanged("Height");
            }
        }

        private SolidColorBrush m_brBrushColor = Brushes.Black;
        public SolidColorBrush BrushColor
        {
            get { return m_brBrushColor; }
            set
            {
                if (m_brBrushColor == value) return;
                m_brBrushColor = value;
                OnPropertyChanged("BrushColor");
            }
        }

        private Thickness m_thBorderThickness = new Thickness(6);
        public Thickness BorderThickness
        {
            get { return m_thBorderThickness; }
            set
            {
                if (m_thBorderThickness == value) return;
                m_thBorderThickness = value;
                OnPropertyChanged("BorderThickness");
            }
        }

        private Thickness m_thDotThickness = new Thickness(0);
        public Thickness DotThickness
        {
            get { return m_thDotThickness; }
            set
            {
                if (m_thDotThickness == value) return;
                m_thDotThickness = value;
                OnPropertyChanged("DotThickness");
            }
        }

        /// <summary>
        /// Field initializers run before the constructor body, so this list is filled when the
        /// constructor indexes it.
        /// </summary>
        public List<SolidColorBrush> DefaultBrushes =
            new List<SolidColorBrush>() {   Brushes.Black,
                                            Brushes.DarkRed,
                                            Brushes.DarkGreen,
                                            Brushes.DarkBlue,
                                            Brushes.Brown,
                                            Brushes.Teal,
                                            Brushes.Purple,
                                            Brushes.DarkSlateGray};

        public SrcItemViewModel(int id)
        {
            Id = id;
            // Each group of four Ids shares one colour, matching the group number in ItemName: Id
            // 9 gives 2 % 8 = 2, DarkGreen; Id 35 gives 8 % 8 = 0, wrapping back to Black.
            BrushColor = DefaultBrushes[(id / 4) % DefaultBrushes.Count];
        }

        public void SetBezel(double horizontal, double vertical)
        {
            // The horizontal value is used for the left and right sides, the vertical value for
            // the top and bottom.
            SetBezel(horizontal, vertical, horizontal, vertical);
        }

        public void SetBezel(double left, double top, double right, double bottom)
        {
            // A side with no bezel gets a 1-wide dot marker; a side with a bezel gets 0.
            if (left <= 0)
            {
                m_thDotThickness.Left = 1;
            }
            else m_thDotThickness.Left = 0;

            m_thBorderThickness.Left = left;

            if (top <= 0)
            {
                m_thDotThickness.Top = 1;
            }
            else m_thDotThickness.Top = 0;

            m_thBorderThickness.Top = top;

            if (right <= 0)
            {
                m_thDotThickness.Right = 1;
            }
            else m_thDotThickness.Right = 0;

            m_thBorderThickness.Right = right;

            if (bottom <= 0)
            {
                m_thDotThickness.Bottom = 1;
            }
            else m_thDotThickness.Bottom = 0;

            m_thBorderThickness.Bottom = bottom;

            OnPropertyChanged("DotThickness");
            OnPropertyChanged("BorderThickness");
            OnPropertyChanged("Width");
            OnPropertyChanged("Height");
        }
    }
}
