/*
 * Holds the custom EDID items, which are created up front and numbered from 1 to count; a count
 * below 1 leaves the list empty.
 */
using System.Collections.ObjectModel;

namespace VideoWallApp
{
    public class CustomEDIDViewModel : BaseViewModel
    {
        private System.Collections.ObjectModel.ObservableCollection<CustomEDIDItemViewModel> m_obcCustomEDIDItems = new System.Collections.ObjectModel.ObservableCollection<CustomEDIDItemViewModel>();

        public CustomEDIDViewModel(int count = 1) : base()
        {
            for (int k = 1; (k <= count); k++)
            {
                m_obcCustomEDIDItems.Add(new CustomEDIDItemViewModel(k));
            }
        }

        public ObservableCollection<CustomEDIDItemViewModel> CustomEDIDItems
        {
            get { return m_obcCustomEDIDItems; }
            set
            {
                if (m_obcCustomEDIDItems == value) return;
                m_obcCustomEDIDItems = value;
                OnPropertyChanged("CustomEDIDItems");
            }
        }

        public void Dispose()
        {
            // Removes the items one at a time from the end, so each removal raises its own
            // collection change for bound views.
            for (int k = m_obcCustomEDIDItems.Count - 1; (k >= 0); k--)
            {
                m_obcCustomEDIDItems.RemoveAt(k);
            }
        }
    }
}
