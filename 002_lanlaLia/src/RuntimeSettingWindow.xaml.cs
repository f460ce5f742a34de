using lanlaLia.Model;
using lanlaLia.UIClass;
using lanlaLia.ViewModel;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml.Serialization;
using System.IO;
using System.Xml;
using lanlaLia.Properties;
using System.Windows.Threading;

namespace lanlaLia
{
	/// <summary>
	/// Interaction logic for RuntimeSettingWindow.xaml
	/// </summary>
	public partial class RuntimeSettingWindow : Window
	{
		/// <summary>
		/// Relative path, so the file is read and written in the current working directory. The
		/// file holds only the reminder hours as one serialized string.
		/// </summary>
		private const string FileName = "mcsSettings.xml";
		private string currentRemindHours;

		public RuntimeSettingWindow()
		{
			InitializeComponent();

			if (File.Exists(FileName))
			{
				XmlSerializer _serializer = new XmlSerializer(typeof(string));
				using (XmlReader reader = XmlReader.Create(FileName))
				{
					currentRemindHours = (string)_serializer.Deserialize(reader);
				}
			}
			else
			{
				// Default reminder interval when no settings file exists yet.
				currentRemindHours = "1500";
			}
			RemindHours.Text = currentRemindHours;

			Analytics.TrackEvent("screen", new Dictionary<string, string>
						{
							{"name", "RuntimeSettingsWindow.xaml" }
						});
		}


		private void Form_Loaded(object sender, RoutedEventArgs e)
		{
			System.Globalization.CultureInfo culture = Settings.Default.DefaultCulture;
		}

		private void NumberOnly(object sender, KeyEventArgs e)
		{
			// Allows digits from both key rows plus Tab, Backspace, Delete and arrows; any of
			// these with Shift or Ctrl is blocked, so Shift+digit symbols and Ctrl+V are kept
			// out; the context menu can still paste any text.
			if (e.Key >= Key.D0 && e.Key <= Key.D9 || e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9 || e.Key == Key.Tab || e.Key == Key.Back || e.Key == Key.Delete || e.Key == Key.Left || e.Key == Key.Right)
			{
				if (e.KeyboardDevice.Modifiers != ModifierKeys.None)
				{
					//not take shift or ctrl
					e.Handled = true;
				}
			}
			else
			{
				e.Handled = true;
			}
		}

		private void OnClosing(object sender, CancelEventArgs e)
		{
			// Empty, zero or unreadable text (pasted, or too long) restores the last accepted
			// value; the value is saved on every close,
			// even when unchanged.
			int hours;
			if (RemindHours.Text == "" || !Int32.TryParse(RemindHours.Text, out hours) || hours == 0)
			{
				System.Windows.MessageBox.Show($"Empty or 0 hours is not allowed\nNo change to hours");
				RemindHours.Text = currentRemindHours;
			}
			else
				currentRemindHours=RemindHours.Text;

			//save
			XmlSerializer _serializer = new XmlSerializer(typeof(string));
			XmlWriterSettings settings = new XmlWriterSettings { Indent = true };

			using (XmlWriter writer = XmlWriter.Create(FileName, settings))
			{
				_serializer.Serialize(writer, currentRemindHours);
			}
		}


	}
}
