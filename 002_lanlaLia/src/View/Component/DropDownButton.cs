using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace lanlaLia.View.Component
{
    /// <summary>
    /// A ToggleButton that opens its DropDown menu below itself while it is checked.
    /// </summary>
    public class DropDownButton : ToggleButton
    {
        public static readonly DependencyProperty DropDownProperty =
            DependencyProperty.Register("DropDown", typeof(ContextMenu), typeof(DropDownButton), new UIPropertyMetadata(null));

        public ContextMenu DropDown
        {
            get { return (ContextMenu)GetValue(DropDownProperty); }
            set { SetValue(DropDownProperty, value); }
        }

        protected override void OnClick()
        {
            if (DropDown == null)
            {
                IsChecked = false;
                return;
            }

            DropDown.PlacementTarget = this;
            DropDown.Placement = PlacementMode.Bottom;
            DropDown.Closed -= On_DropDown_Closed;
            DropDown.Closed += On_DropDown_Closed;
            DropDown.IsOpen = true;
            IsChecked = true;
        }

        private void On_DropDown_Closed(object sender, RoutedEventArgs e)
        {
            IsChecked = false;
        }
    }
}
