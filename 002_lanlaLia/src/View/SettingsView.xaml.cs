/*
 * Edits user settings: the time format, the reconnect timeout count, the runtime reminder value
 * and up to five notification email addresses. The format and numeric values go straight to the
 * shared SettingsManager instance. Email edits go to EmailSetting on the shared view model and are
 * written by EmailSetting.Save, which a one-shot timer calls two seconds after the last accepted
 * edit. OnApplyTemplate copies the current values into the controls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using lanlaLia.Tool;
using lanlaLia.ViewModel;

namespace lanlaLia.View
{
	public partial class SettingsView : UserControl
	{
		private SettingsViewDataContextVM _dataContextVM;
		private Window _parentWnd;
		private Timer _timerSaveEmail;

		public SettingsView()
		{
			_dataContextVM = GlobalControl.MainViewModel.SettinsViewDataContext;
			InitializeComponent();
			// Created disabled, with an infinite due time, until On_NotificationTo_TextChanged
			// arms it. Its callback runs on a thread-pool thread.
			_timerSaveEmail = new Timer(On_SaveEmail_Timeup, null, Timeout.Infinite, Timeout.Infinite);
		}

		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();
			_parentWnd = Window.GetWindow(this);
			// Index 0 stands for IsTwentyFourFormat true and index 1 for false, the same mapping
			// CMB_TimeFormat_SelectionChanged reads back.
			if (SettingsManager.Instance.IsTwentyFourFormat)
				CMB_TimeFormat.SelectedIndex = 0;
			else
				CMB_TimeFormat.SelectedIndex = 1;
			TXTN_TimeoutCount.Text = SettingsManager.Instance.TimeoutCountForReconnect.ToString();
			TXTN_RuntimeReminder.Text = SettingsManager.Instance.RuntimeReminder.ToString();

			// The list fills the boxes by position. ElementAtOrDefault gives null for slots past
			// the end of a short list instead of throwing, and entries after the fifth are not
			// shown.
			List<string> colle = _dataContextVM.EmailSetting.GetNotificationList();
			TXTBOX_MailTo1.Text = colle.ElementAtOrDefault(0);
			TXTBOX_MailTo2.Text = colle.ElementAtOrDefault(1);
			TXTBOX_MailTo3.Text = colle.ElementAtOrDefault(2);
			TXTBOX_MailTo4.Text = colle.ElementAtOrDefault(3);
			TXTBOX_MailTo5.Text = colle.ElementAtOrDefault(4);
		}

		private void CMB_TimeFormat_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// Nothing is written while the combo field is not yet set or while nothing is
			// selected, which is index -1.
			if (CMB_TimeFormat == null || CMB_TimeFormat.SelectedIndex < 0)
				return;

			if (CMB_TimeFormat.SelectedIndex == 0)
				SettingsManager.Instance.IsTwentyFourFormat = true;
			else
				SettingsManager.Instance.IsTwentyFourFormat = false;
		}

		private void On_NotificationTo_TextChanged(object sender, TextChangedEventArgs e)
		{
			if (sender == null)
				return;
			TextBox txtBox = sender as TextBox;
			if (txtBox == null)
				return;
			// The box's Tag picks the slot that SetNotificationList stores this address in.
			int tag = Convert.ToInt32(txtBox.Tag);
			string email = txtBox.Text;
			// An empty box is accepted so a slot can be cleared. Invalid text only gets the error
			// border and is neither stored nor saved.
			if (EmailCtrl.IsValidEmail(email) || email == "")
			{
				_dataContextVM.EmailSetting.SetNotificationList(tag, email);
				txtBox.BorderBrush = (SolidColorBrush)Application.Current.FindResource("BorderColorBrush");
				// Each accepted edit restarts the 2000 ms countdown. Five quick valid keystrokes
				// therefore lead to one Save, two seconds after the last keystroke.
				_timerSaveEmail.Change(2000, Timeout.Infinite);
			}	
			else
				txtBox.BorderBrush = (SolidColorBrush)Application.Current.FindResource("PasswordBoxErrorBorderBrush");
		}

		private void On_SaveEmail_Timeup(object state)
		{
			_dataContextVM.EmailSetting.Save();
		}

		private void On_TXTN_TimeoutCount_LostFocus(object sender, RoutedEventArgs e)
		{
			SettingsManager.Instance.TimeoutCountForReconnect = Convert.ToInt32(TXTN_TimeoutCount.Text);
		}

		private void On_TXTN_RuntimeReminder_LostFocus(object sender, RoutedEventArgs e)
		{
			SettingsManager.Instance.RuntimeReminder = Convert.ToInt32(TXTN_RuntimeReminder.Text);
		}
	}
}
