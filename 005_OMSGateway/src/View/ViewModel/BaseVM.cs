using lanlaLia.Common;

namespace Mivatix.Utility.View.ViewModel
{
    /// <summary>
    /// Base of the gateway's view models: lanlaLia's ViewModelBase under the name its callers use.
    /// </summary>
    public class BaseVM : ViewModelBase
    {
        protected void OnPropertyChange(string propertyName)
        {
            RaisePropertyChanged(propertyName);
        }
    }
}
