/*
 * A user control that shows one password rule. IsPassed and Text are dependency properties, so
 * XAML can bind or style them.
 */
using System.Windows;
using System.Windows.Controls;

namespace lanlaLia.View.Component
{
    public partial class AppPasswordRuleRow : UserControl
    {
        /// <summary>
        /// Both properties are registered without metadata, so IsPassed starts as false and Text
        /// starts as null.
        /// </summary>
        public static readonly DependencyProperty IsPassedProperty = DependencyProperty.Register("IsPassed", typeof(bool), typeof(AppPasswordRuleRow));
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(AppPasswordRuleRow));


        public AppPasswordRuleRow()
        {
            InitializeComponent();
        }

        public bool IsPassed
        {
            get => (bool)GetValue(IsPassedProperty);
            set => SetValue(IsPassedProperty, value);
        }

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }
    }
}
