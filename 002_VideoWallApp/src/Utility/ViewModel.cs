using System.ComponentModel;

namespace Utility
{
    /// <summary>
    /// Base for bindable classes: raises PropertyChanged for a property name.
    /// </summary>
    public class ViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>
    /// An item of a bindable list, such as an EDID choice; the view shows Content.
    /// </summary>
    public class ComboBoxItem : ViewModel
    {
        private string m_strContent;
        public string Content
        {
            get { return m_strContent; }
            set
            {
                if (m_strContent == value) return;
                m_strContent = value;
                OnPropertyChanged("Content");
            }
        }

        public object Tag { get; set; }
    }
}
