using System.Windows.Controls;
using System.Windows.Media;

namespace lanlaLia.View.Component
{
    /// <summary>
    /// A ComboBox that lists the broadcast colours; each item shows its colour and carries the
    /// Color in Tag.
    /// </summary>
    public class DropDownColorBox : ComboBox
    {
        private static readonly Color[] _colors =
        {
            Colors.White, Colors.Black, Colors.Red, Colors.Orange, Colors.Yellow,
            Colors.Green, Colors.Blue, Colors.Purple, Colors.Gray
        };

        public DropDownColorBox()
        {
            foreach (Color color in _colors)
            {
                Items.Add(new ComboBoxItem
                {
                    Tag = color,
                    Content = new Border { Width = 40, Height = 14, Background = new SolidColorBrush(color) }
                });
            }
            SelectedIndex = 0;
        }
    }
}
