/*
 * Code-behind that exposes hour, minute and second as int dependency properties, so the XAML
 * fields can bind a play length. No range is enforced: negatives or values of 60 and above are
 * stored as given.
 */
using System.Windows;
using System.Windows.Controls;

namespace lanlaLia.View.Component
{
    public partial class BroadcastPlayLengthFields
    {
        public BroadcastPlayLengthFields()
        {
            InitializeComponent();
        }
        
        /// <summary>
        /// Registered without metadata, so each value defaults to 0 and none of them binds two-way
        /// by default.
        /// </summary>
        public static readonly DependencyProperty HourProperty = DependencyProperty.Register(
            "Hour", typeof(int), typeof(BroadcastPlayLengthFields));

        public static readonly DependencyProperty MinuteProperty = DependencyProperty.Register(
            "Minute", typeof(int), typeof(BroadcastPlayLengthFields));

        /// <summary>
        /// Registered under the name "Second"; the Second property below reads and writes through
        /// this field.
        /// </summary>
        public static readonly DependencyProperty SecoundProperty = DependencyProperty.Register(
            "Second", typeof(int), typeof(BroadcastPlayLengthFields));

        public int Hour
        {
            get => (int) GetValue(HourProperty);
            set => SetValue(HourProperty, value);
        }

        public int Minute
        {
            get => (int) GetValue(MinuteProperty);
            set => SetValue(MinuteProperty, value);
        }

        public int Second
        {
            get => (int) GetValue(SecoundProperty);
            set => SetValue(SecoundProperty, value);
        }
    }
}
