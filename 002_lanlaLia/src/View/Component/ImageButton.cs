using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace lanlaLia.View.Component
{
    /// <summary>
    /// A Button that shows an icon. It stays a Button, so handlers may compare the sender with
    /// any Button. Without an icon it shows its Content like a plain Button.
    /// </summary>
    public class ImageButton : Button
    {
        public static readonly DependencyProperty IconNormalProperty =
            DependencyProperty.Register("IconNormal", typeof(ImageSource), typeof(ImageButton), new PropertyMetadata(null, On_IconNormal_Changed));

        public ImageSource IconNormal
        {
            get { return (ImageSource)GetValue(IconNormalProperty); }
            set { SetValue(IconNormalProperty, value); }
        }

        private static void On_IconNormal_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ImageButton button = (ImageButton)d;
            if (button.Content == null || button.Content is Image)
                button.Content = new Image { Source = e.NewValue as ImageSource, Stretch = Stretch.None };
        }
    }
}
