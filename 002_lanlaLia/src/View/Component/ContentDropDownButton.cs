using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace lanlaLia.View.Component
{
    /// <summary>
    /// A Button that opens its ContextMenu below itself on a left click.
    /// </summary>
    public class ContentDropDownButton : Button
    {
        protected override void OnClick()
        {
            base.OnClick();

            if (ContextMenu == null)
                return;

            ContextMenu.PlacementTarget = this;
            ContextMenu.Placement = PlacementMode.Bottom;
            ContextMenu.IsOpen = true;
        }
    }
}
