/*
 * Image subclass that shows one of three icons for a nullable boolean. A change to IsTrue runs a
 * static callback that copies IconTrue, IconFalse or IconNull into Source. The icons are read only
 * at that moment, so they should be set before IsTrue changes; replacing an icon later leaves
 * Source as it is until IsTrue changes again.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace lanlaLia.View.Component
{
    public partial class BooleanImage : Image
    {
        public BooleanImage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// No default is given, so IsTrue starts as null, yet Source is not set to IconNull at that
        /// point; setting null again runs no callback, because the value does not change.
        /// </summary>
        public static readonly DependencyProperty IsTrueProperty = DependencyProperty.Register(
            "IsTrue",
            typeof(bool?),
            typeof(BooleanImage),
            new PropertyMetadata(new PropertyChangedCallback(On_IsTrue_Changed)));

        public bool? IsTrue
        {
            get => (bool?) GetValue(IsTrueProperty);
            set => SetValue(IsTrueProperty, value);
        }
        
        public static readonly DependencyProperty IconTrueProperty = DependencyProperty.Register(
            "IconTrue", typeof(ImageSource), typeof(BooleanImage), new UIPropertyMetadata(null));

        public ImageSource IconTrue
        {
            get => (ImageSource) GetValue(IconTrueProperty);
            set => SetValue(IconTrueProperty, value);
        }
        
        public static readonly DependencyProperty IconFalseProperty = DependencyProperty.Register(
            "IconFalse", typeof(ImageSource), typeof(BooleanImage), new UIPropertyMetadata(null));

        public ImageSource IconFalse
        {
            get => (ImageSource) GetValue(IconFalseProperty);
            set => SetValue(IconFalseProperty, value);
        }
        
        public static readonly DependencyProperty IconNullProperty = DependencyProperty.Register(
            "IconNull", typeof(ImageSource), typeof(BooleanImage), new UIPropertyMetadata(null));

        public ImageSource IconNull
        {
            get => (ImageSource) GetValue(IconNullProperty);
            set => SetValue(IconNullProperty, value);
        }

        /// <summary>
        /// WPF calls this only when the value really changes: null to true sets Source to IconTrue,
        /// while true to true does nothing.
        /// </summary>
        static void On_IsTrue_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is BooleanImage booleanImage)
            {
                // Pattern cases on the boxed value; a null-valued bool? boxes to null, so the null
                // case catches it.
                switch (e.NewValue)
                {
                    case null: booleanImage.Source = booleanImage.IconNull; break;
                    case true: booleanImage.Source = booleanImage.IconTrue; break;
                    case false: booleanImage.Source = booleanImage.IconFalse; break;
                }
            }
        }
    }
}
