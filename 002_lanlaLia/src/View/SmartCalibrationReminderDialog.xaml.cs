/*
 * Shows a reminder window whose Add button sets DialogResult to true, which closes the window and
 * returns true to ShowDialog.
 */
using System.Windows;

namespace lanlaLia.View
{
	/// <summary>
	/// SmartCalibrationReminderDialog.xaml 的互動邏輯
	/// </summary>
	public partial class SmartCalibrationReminderDialog : Window
	{
		public SmartCalibrationReminderDialog()
		{
			InitializeComponent();
		}

		private void On_BTN_Add_Click(object sender, RoutedEventArgs e)
		{
			DialogResult = true;
		}
	}
}
