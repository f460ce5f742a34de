/*
 * Groups four text fields into one dotted IPv4-style entry. Each octet is kept as a string
 * dependency property, and the read-only IPAddress property joins them. The key and text handlers
 * move focus between the octet boxes: a period key, or an arrow at the edge of a field, jumps to
 * the neighbouring field, and typing a third character jumps to the next one. Both handlers expect
 * their sender to be a NumericTextBox and ignore anything else. SetFocus lets callers put the
 * caret in a chosen octet with its text selected for overwriting. No range or digit check happens
 * in this class; it only joins what the octet properties hold.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace lanlaLia.View.Component
{
    /// <summary>
    /// IpAddressBox.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class IpAddressBox : UserControl
    {
        //####################################################################
        // 종속성 프로퍼티
        //####################################################################
        public static readonly DependencyProperty IP1Property =
            DependencyProperty.Register("IP1", typeof(string), typeof(IpAddressBox), new UIPropertyMetadata("0"));
        public static readonly DependencyProperty IP2Property =
            DependencyProperty.Register("IP2", typeof(string), typeof(IpAddressBox), new UIPropertyMetadata("0"));
        public static readonly DependencyProperty IP3Property =
            DependencyProperty.Register("IP3", typeof(string), typeof(IpAddressBox), new UIPropertyMetadata("0"));
        public static readonly DependencyProperty IP4Property =
            DependencyProperty.Register("IP4", typeof(string), typeof(IpAddressBox), new UIPropertyMetadata("0"));

        //####################################################################

        #region 생성자
        //********************************************************************
        /// <summary>
        /// 생성자
        /// </summary>
        //********************************************************************
        public IpAddressBox()
        {
            InitializeComponent();
        }
        #endregion
        //####################################################################


        #region IP1
        //***********************************************************************
        //IP1 : string
        //***********************************************************************
        public string IP1
        {
            get { return (string)GetValue(IP1Property); }
            set { SetValue(IP1Property, value); }
        }
        #endregion //@IP1
        //####################################################################
        
        #region IP2
        //***********************************************************************
        //IP2 : string
        //***********************************************************************
        public string IP2
        {
            get { return (string)GetValue(IP2Property); }
            set { SetValue(IP2Property, value); }
        }
        #endregion //@IP2
        //####################################################################
        
        #region IP3
        //***********************************************************************
        //IP3 : string
        //***********************************************************************
        public string IP3
        {
            get { return (string)GetValue(IP3Property); }
            set { SetValue(IP3Property, value); }
        }
        #endregion //@IP3
        //####################################################################
        
        #region IP4
        //***********************************************************************
        //IP4 : string
        //***********************************************************************
        public string IP4
        {
            get { return (string)GetValue(IP4Property); }
            set { SetValue(IP4Property, value); }
        }
        #endregion //@IP4
        //####################################################################
        
        #region IPAddress
        //***********************************************************************
        //IPAddress : string - ro
        //***********************************************************************
        public string IPAddress
        {
            get { return String.Format("{0}.{1}.{2}.{3}", IP1, IP2, IP3, IP4); }
        }
        #endregion //@IPAddress
        //####################################################################

        #region SetFocus(int inputIdx)
        //********************************************************************
        /// <summary>
        /// SetFocus(int inputIdx)
        /// </summary>
        /// <param name="inputIdx"></param>
        //********************************************************************
        public void SetFocus(int inputIdx)
        {
            // Indexes are zero-based: 0 is the first octet box and 3 the last. Any other value,
            // including a negative one, does nothing.
            switch (inputIdx)
            {
                case 0:
                    // Selecting the text before focusing lets the next keystroke replace the whole
                    // octet.
                    TXTBOX_IP1.SelectAll();
                    TXTBOX_IP1.Focus();
                    break;
                case 1:
                    TXTBOX_IP2.SelectAll();
                    TXTBOX_IP2.Focus();
                    break;
                case 2:
                    TXTBOX_IP3.SelectAll();
                    TXTBOX_IP3.Focus();
                    break;
                case 3:
                    TXTBOX_IP4.SelectAll();
                    TXTBOX_IP4.Focus();
                    break;
                default:
                    break;
            }
        }
        #endregion //@ SetFocus(int inputIdx)
        //####################################################################


        //####################################################################
        //####################################################################




        #region On_TXTBOX_IP_PreviewKeyDown(object sender, KeyEventArgs e)
        //***********************************************************************
        //On_TXTBOX_IP_PreviewKeyDown(object sender, KeyEventArgs e)
        //***********************************************************************
        private void On_TXTBOX_IP_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Only NumericTextBox senders are handled, because the branches below read the box's
            // caret position and text.
            NumericTextBox textbox = sender as NumericTextBox;
            if (textbox == null)
                return;

            // Both the numpad decimal key and the main period key act as a field separator.
            if (e.Key == Key.Decimal || e.Key == Key.OemPeriod)
            {
                FocusNavigationDirection focusDirection = FocusNavigationDirection.Next;
                TraversalRequest request = new TraversalRequest(focusDirection);

                // This branch moves focus onward from the element that currently holds keyboard
                // focus, not from the sender.
                UIElement elementWithFocus = Keyboard.FocusedElement as UIElement;

                if (elementWithFocus != null)
                {
                    // The key is marked handled only when focus actually moved, so the period is
                    // swallowed as a separator. When no next element can take focus, MoveFocus
                    // returns false and the period reaches the box as normal input.
                    if (elementWithFocus.MoveFocus(request))
                        e.Handled = true;
                }
            }
            else if (e.Key == Key.Left && textbox.CaretIndex == 0)
            {
                // Left at caret position 0 steps back to the previous element in focus order.
                // Inside the text, Left moves the caret as usual.
                if (textbox.MoveFocus(new TraversalRequest(FocusNavigationDirection.Previous)))
                    e.Handled = true;
            }
            else if (e.Key == Key.Right && textbox.CaretIndex == textbox.Text.Length)
            {
                // Right at the end of the text mirrors this, moving to the next element in focus
                // order.
                if (textbox.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next)))
                    e.Handled = true;
            }
        }
        #endregion //@ On_TXTBOX_IP_PreviewKeyDown(object sender, KeyEventArgs e)
        //####################################################################
        
        #region On_TXTBOX_IP_TextChanged(object sender, TextChangedEventArgs e)
        //********************************************************************
        /// <summary>
        /// On_TXTBOX_IP_TextChanged(object sender, TextChangedEventArgs e)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        //********************************************************************
        private void On_TXTBOX_IP_TextChanged(object sender, TextChangedEventArgs e)
        {
            NumericTextBox textbox = sender as NumericTextBox;
            
            if(textbox != null)
            {
                // Three characters is the longest octet, e.g. "255", so reaching that length moves
                // on to the next field: "19" stays, "192" jumps.
                if (textbox.Text.Length >= 3)
                {
                    FocusNavigationDirection focusDirection = FocusNavigationDirection.Next;
                    TraversalRequest request = new TraversalRequest(focusDirection);

                    UIElement elementWithFocus = Keyboard.FocusedElement as UIElement;

                    if (elementWithFocus != null)
                    {
                        // Only the box that holds keyboard focus may move focus on. Text set on
                        // another box, for example through a binding, then does not pull focus
                        // away.
                        if (elementWithFocus == textbox)
                        {
                            if (elementWithFocus.MoveFocus(request))
                                e.Handled = true;
                        }
                    }
                }
            }
        }
        #endregion //@ On_TXTBOX_IP_TextChanged(object sender, TextChangedEventArgs e)
        //####################################################################

    }
}
