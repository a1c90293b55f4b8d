/*
 * Gives view models a handler that re-raises a model's PropertyChanged under the same property
 * name, and a helper that posts EXECUTE_COMMAND events through the EventManager singleton.
 */
using System.ComponentModel;
using ConnLib;
using Utility;
using DiscoveryLib;

namespace VideoWallApp
{
    public class BaseViewModel : ViewModel
    {
        #region [Event for External Request]
        protected virtual void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            OnPropertyChanged(e.PropertyName);
        }
        protected virtual void PostEvent(params object[] args)
        {
            EventManager.Singleton.PostEvent(EventManager.EVENT_ID.EXECUTE_COMMAND, args);
        }
        #endregion
    }
}
