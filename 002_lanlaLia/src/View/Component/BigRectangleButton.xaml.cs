/*
 * Button subclass that loads its XAML and adds an IconNormal image, held as a dependency property
 * so markup can bind or style it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace lanlaLia.View.Component
{
    public partial class BigRectangleButton : Button
    {
        public BigRectangleButton()
        {
            InitializeComponent();
        }
        
        /// <summary>
        /// Defaults to null, and no change callback is registered, so setting it only stores the
        /// value.
        /// </summary>
        public static readonly DependencyProperty IconNormalProperty = DependencyProperty.Register(
            "IconNormal", typeof(ImageSource), typeof(BigRectangleButton), new UIPropertyMetadata(null));

        public ImageSource IconNormal
        {
            get =>
                (ImageSource)GetValue(IconNormalProperty);
            set =>
                SetValue(IconNormalProperty, value);
        }
    }
}
