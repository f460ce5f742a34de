using System.Windows.Controls.Primitives;

namespace lanlaLia.View.Component
{
    /// <summary>
    /// The expander arrow of a tree item (named "Expander" in the item template).
    /// </summary>
    public class ExpandCollapseToggleButton : ToggleButton
    {
    }
}
