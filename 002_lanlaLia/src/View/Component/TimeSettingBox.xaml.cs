/*
 * Time picker that stores hours and minutes as text dependency properties and can switch between
 * 24-hour and 12-hour display with a meridiem combo box. Changing IsTwentyFourFormat runs a
 * callback that rewrites the hour text and the hour box's allowed range so the same clock time
 * appears in the new format. HoursValue and MinutesValue parse the texts back into numbers,
 * turning 12-hour input into a 0–23 hour. Throughout, meridiem index 0 acts as AM and index 1 as
 * PM.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace lanlaLia.View.Component
{
    public partial class TimeSettingBox
    {
        public static readonly DependencyProperty HoursTextProperty = DependencyProperty.Register("HoursText", typeof(string), typeof(TimeSettingBox), new PropertyMetadata("12", new PropertyChangedCallback(On_Hour_PropertyChanged)));
        public static readonly DependencyProperty MinutesTextProperty = DependencyProperty.Register("MinutesText", typeof(string), typeof(TimeSettingBox), new PropertyMetadata("30", new PropertyChangedCallback(On_Minute_PropertyChanged)));
        public static readonly DependencyProperty IsTwentyFourFormatProperty = DependencyProperty.Register("IsTwentyFourFormat", typeof(bool), typeof(TimeSettingBox), new PropertyMetadata(true, new PropertyChangedCallback(On_IsTwentyFourFormat_PropertyChanged)));
        /// <summary>
        /// The DateTime.Now default is evaluated once when the static field initializes, so every
        /// instance that never sets TimeValue shares that startup time.
        /// </summary>
        public static readonly DependencyProperty TimeValueProperty = DependencyProperty.Register("TimeValue", typeof(DateTime), typeof(TimeSettingBox), new PropertyMetadata(DateTime.Now));

        private static void On_Hour_PropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            
        }

        private static void On_Minute_PropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            
        }

        private static void On_IsTwentyFourFormat_PropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var timeBox = d as TimeSettingBox;
            if (timeBox == null)
            {
                return;
            }

            bool newValue = (bool) e.NewValue;
            bool oldValue = (bool) e.OldValue;

            // Convert.ToInt32 throws FormatException on non-numeric hour text and returns 0 for
            // null, unlike HoursValue, which uses TryParse.
            int hourValue = Convert.ToInt32(timeBox.HoursText);

            if (newValue)
            {
                timeBox.CMB_Meridiem.Visibility = Visibility.Collapsed;
                timeBox.TXT_Hour.MaxValue = 23;
                timeBox.TXT_Hour.MinValue = 0;

                // From 12-hour to 24-hour: with PM selected, hours 1–11 gain 12 (3 PM becomes 15)
                // and 12 stays 12; with AM, 12 becomes 0 and other hours are kept.
                if (timeBox.CMB_Meridiem.SelectedIndex == 1)
                {
                    if (hourValue == 12)
                    {
                        // Both the text box and HoursText are written so the display and the bound
                        // property agree; HoursText's change callback does nothing further.
                        timeBox.TXT_Hour.Text = timeBox.HoursText = Convert.ToString(hourValue);
                    }
                    else
                    {
                        timeBox.TXT_Hour.Text = timeBox.HoursText = Convert.ToString(hourValue + 12);
                    }
                }
                else
                {
                    if (hourValue == 12)
                    {
                        timeBox.TXT_Hour.Text = timeBox.HoursText = Convert.ToString(0);
                    }
                    else
                    {
                        timeBox.TXT_Hour.Text = timeBox.HoursText = Convert.ToString(hourValue);
                    }
                }
            }
            else
            {
                timeBox.CMB_Meridiem.Visibility = Visibility.Visible;
                timeBox.TXT_Hour.MaxValue = 12;
                timeBox.TXT_Hour.MinValue = 1;

                // From 24-hour to 12-hour: hours 0–11 select AM, with 0 shown as 12; hours 12–23
                // select PM, with 12 kept and 13–23 reduced by 12 (15 becomes 3).
                if (hourValue < 12)
                {
                    timeBox.CMB_Meridiem.SelectedIndex = 0;

                    if (hourValue == 0)
                    {
                        timeBox.TXT_Hour.Text = timeBox.HoursText = Convert.ToString(12);
                    }
                    else
                    {
                        timeBox.TXT_Hour.Text = timeBox.HoursText = Convert.ToString(hourValue);
                    }
                }
                else
                {
                    timeBox.CMB_Meridiem.SelectedIndex = 1;

                    if (hourValue == 12)
                    {
                        timeBox.TXT_Hour.Text = timeBox.HoursText = Convert.ToString(hourValue);
                    }
                    else
                    {
                        timeBox.TXT_Hour.Text = timeBox.HoursText = Convert.ToString(hourValue - 12);
                    }
                }
            }
        }

        public string HoursText
        {
            get
            {
                return (string)this.GetValue(HoursTextProperty);
            }
            set
            {
                this.SetValue(HoursTextProperty, value);
            }
        }

        public string MinutesText
        {
            get
            {
                return (string)this.GetValue(MinutesTextProperty);
            }
            set
            {
                this.SetValue(MinutesTextProperty, value);
            }
        }

        public bool IsTwentyFourFormat
        {
            get
            {
                return (bool)this.GetValue(IsTwentyFourFormatProperty);
            }
            set
            {
                this.SetValue(IsTwentyFourFormatProperty, value);
            }
        }

        /// <summary>
        /// Returns the hour on a 0–23 scale whatever the display format: in 12-hour mode AM 12
        /// gives 0 and PM 1–11 gain 12, so PM 7 gives 19. Unparsable text yields 0 because TryParse
        /// sets value to 0 on failure.
        /// </summary>
        public int HoursValue
        {
            get
            {
                int value = 0;
                int.TryParse(this.HoursText, out value);

                if (!this.IsTwentyFourFormat)
                {
                    if (this.CMB_Meridiem.SelectedIndex == 0 && value == 12)
                    {
                        value = 0;
                    }
                    else if (this.CMB_Meridiem.SelectedIndex == 1 && value < 12)
                    {
                        value += 12;
                    }
                }

                return value;
            }
        }

        /// <summary>
        /// Minutes are returned as parsed, with no range check; unparsable text yields 0.
        /// </summary>
        public int MinutesValue
        {
            get
            {
                int value = 0;
                int.TryParse(this.MinutesText, out value);

                return value;
            }
        }

        public TimeSettingBox()
        {
            this.InitializeComponent();
        }
    }
}
