using System.Windows.Controls;
using System.Windows.Media.Media3D;

namespace VideoWallApp
{
    /// <summary>
    /// Interaction logic for TriggersSlider.xaml
    /// </summary>
    public partial class TriggersSlider : Slider
    {
        /// <summary>
        /// A Slider whose markup adds nothing to the base template.
        /// </summary>
        public TriggersSlider()
        {
            InitializeComponent();
        }
    }
}
