using System;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace lanlaLia.View.Component
{
    /// <summary>
    /// NumericTextBox.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class NumericTextBox : TextBox
    {
        //####################################################################
        // 종속성 프로퍼티
        //####################################################################
        public static readonly DependencyProperty MaxValueProperty =
            DependencyProperty.Register("MaxValue", typeof(double), typeof(NumericTextBox), new PropertyMetadata(0.0));
        /// <summary>
        /// Both bounds default to 0.0, so a box left at the defaults clamps every parsed value to
        /// 0. MaxValue has to be set for larger numbers; e.g. MaxValue 255 lets 0 to 255 through.
        /// </summary>
        public static readonly DependencyProperty MinValueProperty =
            DependencyProperty.Register("MinValue", typeof(double), typeof(NumericTextBox), new PropertyMetadata(0.0));
        /// <summary>
        /// Target length of the text, counting any minus sign; 0 means no padding.
        /// </summary>
        public static readonly DependencyProperty FillZeroCountProperty =
            DependencyProperty.Register("FillZeroCount", typeof(int), typeof(NumericTextBox), new PropertyMetadata(0));

        //####################################################################
        
        //####################################################################
        // Fields
        //####################################################################
        private string _textInput;
        /// <summary>
        /// Last formatted, in-range text. It starts empty and is what On_LostFocus puts back when
        /// the user leaves the box blank.
        /// </summary>
        private string _textCurrent = "";

        //####################################################################
        
        #region 생성자
        //********************************************************************
        /// <summary>
        /// 생성자
        /// </summary>
        //********************************************************************
        public NumericTextBox()
        {
            InitializeComponent();
        }
        #endregion
        //####################################################################


        #region MaxValue
        //********************************************************************
        /// <summary>
        /// MaxValue
        /// </summary>
        //********************************************************************
        public double MaxValue
        {
            get { return (double)GetValue(MaxValueProperty); }
            set { SetValue(MaxValueProperty, value); }
        }
        #endregion //@ MaxValue
        //####################################################################
        
        #region MinValue
        //********************************************************************
        /// <summary>
        /// MinValue
        /// </summary>
        //********************************************************************
        public double MinValue
        {
            get { return (double)GetValue(MinValueProperty); }
            set { SetValue(MinValueProperty, value); }
        }
        #endregion //@ MinValue
        //####################################################################
        
        #region FillZeroCount
        //********************************************************************
        /// <summary>
        /// FillZeroCount
        /// </summary>
        //********************************************************************
        public int FillZeroCount
        {
            get { return (int)GetValue(FillZeroCountProperty); }
            set { SetValue(FillZeroCountProperty, value); }
        }
        #endregion //@ FillZeroCount
        //####################################################################
        
        //####################################################################

        #region On_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        //********************************************************************
        /// <summary>
        /// On_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        //********************************************************************
        private void On_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A click on an unfocused box only takes focus. Marking the click handled keeps the
            // TextBox from placing the caret, which would otherwise clear the selection made in
            // On_GotFocus.
            if (!IsKeyboardFocusWithin)
            {
                Focus();
                e.Handled = true;
            }
        }
        #endregion //@ On_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        //####################################################################

        #region void On_GotFocus(object sender, RoutedEventArgs e)
        //********************************************************************
        /// <summary>
        /// void On_GotFocus(object sender, RoutedEventArgs e)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        //********************************************************************
        private void On_GotFocus(object sender, RoutedEventArgs e)
        {
            // SelectAll is queued on the dispatcher so it runs after the focus change and the
            // current input event have finished.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                this.SelectAll();
            }));
            e.Handled = true;
        }
        //####################################################################
        #endregion //@ void On_GotFocus(object sender, RoutedEventArgs e)
        //####################################################################

        #region void On_LostFocus(object sender, RoutedEventArgs e)
        //********************************************************************
        /// <summary>
        /// void On_LostFocus(object sender, RoutedEventArgs e)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        //********************************************************************
        private void On_LostFocus(object sender, RoutedEventArgs e)
        {
            // An empty box gets back the last accepted text, padded. With _textCurrent still empty
            // and FillZeroCount 3 that is "000"; with FillZeroCount 0 the box stays empty.
            if (this.Text == "")
            {
                this.Text = GetFormatText(this._textCurrent);
                this.CaretIndex = this.Text.Length;
            }
            else
            {
                double dval = 0;
                try
                {
                    dval = Convert.ToDouble(this.Text);
                }
                catch (Exception)
                {
                    // Text that passed the character filter can still fail to parse; e.g. "1-2" or
                    // "1.2.3" ends up as MinValue.
                    this.Text = GetFormatText(String.Format("{0}", this.MinValue)); //입력값이 잘못된 경우, 최소값을 설정하고
                    this.CaretIndex = this.Text.Length;
                    this._textCurrent = this.Text;
                    return; //다른 처리 없음
                }

                // Values above MaxValue are clamped first, then values below MinValue, so if
                // MinValue exceeds MaxValue the result is MinValue. With a range of 0 to 255,
                // "300" becomes "255".
                if (dval > this.MaxValue)
                    dval = this.MaxValue;

                if (dval < this.MinValue)
                    dval = this.MinValue;

                // Writing Text back also normalises the number; e.g. "007" becomes "7" before
                // padding.
                this.Text = GetFormatText(String.Format("{0}", dval));
                this.CaretIndex = this.Text.Length;
                this._textCurrent = this.Text;
            }
            
        }
        //####################################################################
        #endregion //@ void On_LostFocus(object sender, RoutedEventArgs e)
        //####################################################################

        #region void OnPreviewTextInput(object sender, TextCompositionEventArgs e)
        //********************************************************************
        /// <summary>
        /// void OnPreviewTextInput(object sender, TextCompositionEventArgs e)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        //********************************************************************
        private void OnPreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Handling the event cancels the keystroke, so only text with no character outside
            // digits, '.' and '-' reaches the box. Where a sign or dot lands is checked later, by
            // parsing.
            e.Handled = !IsTextAllowed(e.Text);
            this._textInput = e.Text;
        }
        //####################################################################
        #endregion //@ void OnPreviewTextInput(object sender, TextCompositionEventArgs e)
        //####################################################################
        
        #region void PastingHandler(object sender, RoutedEventArgs e)

        //********************************************************************
        /// <summary>
        /// void PastingHandler(object sender, RoutedEventArgs e)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        //********************************************************************
        private void PastingHandler(object sender, DataObjectPastingEventArgs e)
        {
            // Pastes that carry no string are cancelled outright.
            if (e.DataObject.GetDataPresent(typeof(String)))
            {
                String text = (String)e.DataObject.GetData(typeof(String));
                // Uses the same filter as typed input, so a pasted "12a" is rejected as a whole
                // rather than trimmed.
                if (!IsTextAllowed(text))
                {
                    e.CancelCommand();
                }
            }
            else
            {
                e.CancelCommand();
            }           
        }
        //####################################################################
        #endregion //@ void PastingHandler(object sender, RoutedEventArgs e)
        //####################################################################
        
        #region void OnTextChanged(object sender, TextChangedEventArgs e)
        //********************************************************************
        /// <summary>
        /// void OnTextChanged(object sender, TextChangedEventArgs e)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        //********************************************************************
        private void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            // An empty box is left alone while editing, so the user can clear it and type anew; a
            // lone minus sign too when MinValue allows negatives, so a negative number can be
            // started. The fallback happens in On_LostFocus.
            if (this.Text == "" || (this.Text == "-" && this.MinValue < 0))
            {
                return;
            }
            
            double dval = 0;
            try
            {
                dval = Convert.ToDouble(this.Text);
            }
            catch (Exception)
            {
                // dval is still 0 here because the conversion threw, even when MinValue is above
                // 0. For example, "5-" ends here, as does a lone "-" when MinValue is not
                // negative; On_LostFocus later parses that 0 and lifts it to MinValue.
                this.Text = GetFormatText(String.Format("{0}", dval)); //입력값이 잘못된 경우, 0을 보여준다.
                this.CaretIndex = this.Text.Length;
                this._textCurrent = this.Text;
                return; //다른 처리 없음
            }           

            // With MaxValue 255, typing "3", "0", "0" gives "30" and then "300", which is clamped
            // to "255".
            if (dval > this.MaxValue)
                dval = this.MaxValue;

            if (dval < this.MinValue)
                dval = this.MinValue;

            // Assigning Text inside TextChanged raises the event again; that pass sees an already
            // formatted, in-range value. Reformatting on every change also drops whatever the
            // parser discards: where '.' is the decimal separator, "1." parses to 1 and is written
            // back as "1". With FillZeroCount 3, "1" becomes "001", and typing "2" gives "0012",
            // which parses to 12 and is written back as "012".
            this.Text = GetFormatText(String.Format("{0}", dval));
            // The caret goes to the end after every rewrite, so a digit typed in the middle still
            // leaves the caret at the end.
            this.CaretIndex = this.Text.Length;
            _textCurrent = this.Text;

            if(this.MaxValue == dval)
            {
                // Reaching the maximum selects the text, so the next keystroke replaces it instead
                // of appending and being clamped again.
                this.SelectAll();
            }
        }
        //####################################################################
        #endregion //@ void OnTextChanged(object sender, TextChangedEventArgs e)
        //####################################################################
        
        #region bool IsTextAllowed(String text)
        //********************************************************************
        /// <summary>
        /// bool IsTextAllowed(String text)
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        //********************************************************************
        private bool IsTextAllowed(String text)
        {
            // The pattern matches any run of characters other than digits, '.' and '-'; a match
            // anywhere rejects the text. An empty string has no match and is allowed.
            Regex regex = new Regex("[^0-9.-]+"); //regex that matches disallowed text
            return !regex.IsMatch(text);
        }
        //####################################################################
        #endregion //@ bool IsTextAllowed(String text)
        //####################################################################

        #region string GetFormatText(string txt)
        //********************************************************************
        /// <summary>
        /// string GetFormatText(string txt)
        /// </summary>
        /// <param name="txt"></param>
        /// <returns></returns>
        //********************************************************************
        private string GetFormatText(string txt)
        {
            // Pads only when the text is shorter than FillZeroCount; longer text passes unchanged.
            if (txt.Length < this.FillZeroCount)
            {
                // A leading minus is kept in front of the zeros but still counts toward the
                // length, so "-5" with FillZeroCount 3 becomes "-05".
                string sign = txt.StartsWith("-") ? "-" : "";
                string result = sign;
                // Adds as many zeros as FillZeroCount minus the current length; "7" with
                // FillZeroCount 3 gets two, giving "007".
                for (int i = 0; i < this.FillZeroCount - txt.Length; ++i)
                {
                    result += "0";
                }
                result += txt.Substring(sign.Length);
                return result;
            }
            return txt;
        }
        //####################################################################
        #endregion //@ string GetFormatText(string txt)
        //####################################################################
        
        //####################################################################

    }
}
