/*
 * Extends TextBox with a description text, an input hint and two flags, and turns the IsInputError
 * flag into showing or hiding an error ToolTip. When IsInputError changes, the static callback
 * looks for a ToolTip object in the box's ToolTip property. It anchors that ToolTip to the box,
 * then either shows it with the current InputHint text or hides it. DescriptText and
 * IsOpenInputHint are only stored here; nothing in this code reads them.
 */
using System.Windows;
using System.Windows.Controls;

namespace lanlaLia.View.Component
{
    /// <summary>
    /// InputTextBox.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class InputTextBox : TextBox
    {
        //####################################################################
        // 종속성 프로퍼티
        //####################################################################
        public static readonly DependencyProperty DescriptTextProperty =
            DependencyProperty.Register("DescriptText", typeof(string), typeof(InputTextBox), new PropertyMetadata(""));
        /// <summary>
        /// Plain bool flag with a false default and no change callback, so setting it has no effect
        /// within this code-behind.
        /// </summary>
        public static readonly DependencyProperty IsOpenInputHintProperty =
            DependencyProperty.Register("IsOpenInputHint", typeof(bool), typeof(InputTextBox), new PropertyMetadata(false));
        /// <summary>
        /// Text that On_IsInputError_Changed copies into the ToolTip when an error turns on. It
        /// defaults to an empty string.
        /// </summary>
        public static readonly DependencyProperty InputHintProperty =
            DependencyProperty.Register("InputHint", typeof(string), typeof(InputTextBox), new PropertyMetadata(""));
        /// <summary>
        /// Only this property has a change callback. WPF calls it only when the stored value
        /// actually changes, so setting true twice in a row updates the ToolTip once.
        /// </summary>
        public static readonly DependencyProperty IsInputErrorProperty =
            DependencyProperty.Register("IsInputError", typeof(bool), typeof(InputTextBox), new PropertyMetadata(false, new PropertyChangedCallback(On_IsInputError_Changed)));

        //####################################################################
        
        private static void On_IsInputError_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The callback is static and shared by every instance, so the instance comes from d.
            // The as-cast skips anything that is not an InputTextBox.
            InputTextBox textbox = d as InputTextBox;
            if (textbox != null)
            {
                bool isChange = (bool)e.NewValue;
                // Acts only when ToolTip holds a ToolTip object. A plain string tooltip, or no
                // tooltip at all, makes this callback do nothing.
                ToolTip tip = textbox.ToolTip as ToolTip;
                if (tip != null)
                {
                    // Anchoring the tip to this box makes its placement relative to the box when
                    // it is shown from here.
                    tip.PlacementTarget = textbox;
                    if (isChange)
                    {
                        tip.Visibility = Visibility.Visible;
                        // InputHint is copied at the moment the error turns on. If InputHint
                        // changes later while IsInputError stays true, the tip keeps the old text
                        // until the flag goes false and then true again.
                        tip.Content = textbox.InputHint;
                    }
                    else
                    {
                        // Hidden keeps the ToolTip object as it is but invisible; the content set
                        // earlier is left unchanged.
                        tip.Visibility = Visibility.Hidden;
                    }
                }
            }
        }

        //####################################################################
        
        #region 생성자
        //********************************************************************
        /// <summary>
        /// 생성자
        /// </summary>
        //********************************************************************
        public InputTextBox()
        {
            InitializeComponent();
        }
        #endregion
        //#####################################################################

        #region DescriptText
        //********************************************************************
        /// <summary>
        /// DescriptText
        /// </summary>
        //********************************************************************
        public string DescriptText
        {
            get { return (string)GetValue(DescriptTextProperty); }
            set { SetValue(DescriptTextProperty, value); }
        }
        #endregion //@ DescriptText
        //######################################################################
        
        #region IsOpenInputHint
        //********************************************************************
        /// <summary>
        /// IsOpenInputHint
        /// </summary>
        //********************************************************************
        public bool IsOpenInputHint
        {
            get { return (bool)GetValue(IsOpenInputHintProperty); }
            set { SetValue(IsOpenInputHintProperty, value); }
        }
        #endregion //@ IsOpenInputHint
        //######################################################################
        
        #region InputHint
        //********************************************************************
        /// <summary>
        /// InputHint
        /// </summary>
        //********************************************************************
        public string InputHint
        {
            get { return (string)GetValue(InputHintProperty); }
            set { SetValue(InputHintProperty, value); }
        }
        #endregion //@ InputHint
        //######################################################################
        
        #region IsInputError
        //********************************************************************
        /// <summary>
        /// IsInputError
        /// </summary>
        //********************************************************************
        public bool IsInputError
        {
            get { return (bool)GetValue(IsInputErrorProperty); }
            set { SetValue(IsInputErrorProperty, value); }
        }
        #endregion //@ IsInputError
        //######################################################################

    }
}
