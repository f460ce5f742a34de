/*
 * A ComboBox that only adds DefaultText, a string dependency property that is empty by default,
 * next to the markup loaded by InitializeComponent. No code in this class reads DefaultText.
 */
using System.Windows;
using System.Windows.Controls;

namespace lanlaLia.View.Component
{
    public partial class WatermarkComboBox : ComboBox
    {
        public WatermarkComboBox()
        {
            InitializeComponent();
        }

        public static readonly DependencyProperty DefaultTextProperty =
             DependencyProperty.Register("DefaultText", typeof(string), typeof(WatermarkComboBox),
             new PropertyMetadata(""));

        public string DefaultText
        {
            get { return (string)GetValue(DefaultTextProperty); }
            set { SetValue(DefaultTextProperty, value); }
        }
    }
}
