using System.Windows;
using Mivatix.Utility.View.ViewModel;
using OMSGateway.Model.Utility;

namespace OMSGateway.View.Component.Element
{
    /// <summary>
    /// Lets a dialog or loading window own the dialogs opened from it, with its overlay shown
    /// while they are open.
    /// </summary>
    public class CustomDialogVM : BaseVM, IVMOfDialogHelper
    {
        internal CustomDialogVM(Window view)
        {
            View = view;
        }

        public Window View { get; }

        public Visibility FGVisibility { get; private set; } = Visibility.Collapsed;

        public void SetFGVisible(bool visible)
        {
            FGVisibility = visible ? Visibility.Visible : Visibility.Collapsed;
            OnPropertyChange(nameof(FGVisibility));
        }
    }
}
