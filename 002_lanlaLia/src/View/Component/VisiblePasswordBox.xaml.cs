/*
 * A user control that shows one password either masked or as plain text, with the Password
 * dependency property as the shared value. On load it finds the PasswordBox and TextBox parts in
 * its template and copies Password into the PasswordBox once. After that, edits in the masked box
 * are written back into Password. Focus that lands on the control is passed to whichever part
 * matches IsShowPassword. Setting IsPasswordError shows the InputHint text in the control's
 * ToolTip or hides it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace lanlaLia.View.Component
{
    /// <summary>
    /// VisiblePasswordBox.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class VisiblePasswordBox : UserControl
    {
        /// <summary>
        /// Filled in On_Loaded by template lookup and null until then, or if the template lacks a
        /// matching part.
        /// </summary>
        private PasswordBox PART_Password;
        private TextBox PART_ShowPassword;
        public static readonly DependencyProperty DescriptTextProperty =
             DependencyProperty.Register("DescriptText", typeof(string), typeof(VisiblePasswordBox),
             new PropertyMetadata(""));
        public static readonly DependencyProperty PasswordProperty =
             DependencyProperty.Register("Password", typeof(string), typeof(VisiblePasswordBox),
             new PropertyMetadata(""));
        public static readonly DependencyProperty IsShowPasswordProperty =
             DependencyProperty.Register("IsShowPassword", typeof(bool), typeof(VisiblePasswordBox),
             new PropertyMetadata(false));
        public static readonly DependencyProperty IsOpenInputHintProperty =
            DependencyProperty.Register("IsOpenInputHint", typeof(bool), typeof(VisiblePasswordBox), new PropertyMetadata(false));
        public static readonly DependencyProperty InputHintProperty =
            DependencyProperty.Register("InputHint", typeof(string), typeof(VisiblePasswordBox), new PropertyMetadata(""));
        public static readonly DependencyProperty CornerRadiusProperty =
            DependencyProperty.Register("CornerRadius", typeof(CornerRadius), typeof(VisiblePasswordBox), new PropertyMetadata(default(CornerRadius)));
        /// <summary>
        /// Nullable, so "no error state set" is the default. The callback treats true as an error
        /// and both false and null as no error.
        /// </summary>
        public static readonly DependencyProperty IsPasswordErrorProperty =
            DependencyProperty.Register("IsPasswordError", typeof(bool?), typeof(VisiblePasswordBox), new PropertyMetadata(null, On_IsPasswordError_Changed));
        public VisiblePasswordBox()
        {
            InitializeComponent();
        }
        public string Password
        {
            get
            {
                return (string)GetValue(PasswordProperty);
            }
            set
            {
                SetValue(PasswordProperty, value);
            }
        }
        public string DescriptText
        {
            get
            {
                return (string)GetValue(DescriptTextProperty);
            }
            set
            {
                SetValue(DescriptTextProperty, value);
            }
        }
        public bool IsShowPassword
        {
            get
            {
                return (bool)GetValue(IsShowPasswordProperty);
            }
            set
            {
                SetValue(IsShowPasswordProperty, value);
            }
        }
        public bool IsOpenInputHint
        {
            get
            {
                return (bool)GetValue(IsOpenInputHintProperty);
            }
            set
            {
                SetValue(IsOpenInputHintProperty, value);
            }
        }
        public string InputHint
        {
            get
            {
                return (string)GetValue(InputHintProperty);
            }
            set
            {
                SetValue(InputHintProperty, value);
            }
        }
        public CornerRadius CornerRadius
        {
            get => (CornerRadius)GetValue(CornerRadiusProperty);
            set => SetValue(CornerRadiusProperty, value);
        }
        public bool? IsPasswordError
        {
            get
            {
                return (bool?)GetValue(IsPasswordErrorProperty);
            }
            set
            {
                SetValue(IsPasswordErrorProperty, value);
            }
        }

        /// <summary>
        /// Acts only when the control's ToolTip is a ToolTip object. InputHint is copied at the
        /// moment the value turns true, so a later InputHint change shows only after
        /// IsPasswordError changes again.
        /// </summary>
        private static void On_IsPasswordError_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is VisiblePasswordBox passwordBox)
            {
                bool? bNewValue = (bool?)e.NewValue;
                if (passwordBox.ToolTip is ToolTip toolTip)
                {
                    if (bNewValue == true)
                    {
                        toolTip.Content = passwordBox.InputHint;
                        toolTip.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        toolTip.Visibility = Visibility.Hidden;
                    }
                }
            }
        }

        private void On_Loaded(object sender, RoutedEventArgs e)
        {
            // Looked up with this control as the templated parent. The as casts leave a field null
            // rather than throw on a missing or wrongly typed part.
            PART_Password = Template.FindName("PART_Password", this) as PasswordBox;
            PART_ShowPassword = Template.FindName("PART_ShowPassword", this) as TextBox;
            // PasswordBox text has no binding, so the current Password is pushed in by hand. The
            // resulting PasswordChanged sees equal values and writes nothing back.
            if (PART_Password != null && Password != null)
                PART_Password.Password = Password;
            SetFocusToInputBox();
        }

        /// <summary>
        /// The PasswordBox's text cannot be bound, so it is copied into Password on each change
        /// (the visible TextBox is bound to Password directly).
        /// </summary>
        private void On_PART_Password_PasswordChanged(object sender, RoutedEventArgs e)
        {
            PasswordBox pb = (PasswordBox)sender;
            if (Password != pb.Password)
                Password = pb.Password;
        }

        private void On_GotFocus(object sender, RoutedEventArgs e)
        {
            SetFocusToInputBox();
        }

        private void On_PART_ShowPassword_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            TextBox tb = sender as TextBox;
            // On the first click into an unfocused box, focusing it and marking the click handled
            // stops the TextBox from placing the caret. That keeps the SelectAll done on GotFocus.
            // Later clicks pass through normally.
            if (tb != null && tb.IsKeyboardFocusWithin == false)
            {
                tb.Focus();
                e.Handled = true;
            }
        }
        private void On_PART_ShowPassword_GotFocus(object sender, RoutedEventArgs e)
        {
            TextBox tb = sender as TextBox;
            tb.SelectAll();
        }

        private void SetFocusToInputBox()
        {
            // IsFocused is true only when this control itself holds focus, not one of its
            // children. In that case focus is passed inward; otherwise nothing is moved.
            if (IsFocused == false)
                return;
            // Picks the part for the current display mode. Before On_Loaded has found the parts,
            // the null-conditional calls do nothing.
            if (IsShowPassword)
                PART_ShowPassword?.Focus();
            else
                PART_Password?.Focus();
        }
    }
}
