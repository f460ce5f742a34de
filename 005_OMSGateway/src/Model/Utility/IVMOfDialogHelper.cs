/*
 * Gives a dialog helper a view model's window and its FG visibility toggle.
 */
using System.Windows;

namespace OMSGateway.Model.Utility
{
    interface IVMOfDialogHelper
    {
        Window View { get; }
        void SetFGVisible(bool visible);
    }
}
