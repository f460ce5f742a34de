/*
 * Edits a Vioso device's properties through a property view model built from that device. The view
 * model raises CmdSave or CmdCancel, which apply or discard the changes and then close the dialog
 * by setting DialogResult.
 */
using System.Windows;
using lanlaLia.ViewModel;

namespace lanlaLia.View
{
    /// <summary>
    /// ViosoDevicePropertyDialog.xaml 的互動邏輯
    /// </summary>
    public partial class ViosoDevicePropertyDialog : Window
    {
        private ViosoDeviceVM _device;
        private ViosoDevicePropertyVM _vm;

        public ViosoDevicePropertyDialog(ViosoDeviceVM device)
        {
            InitializeComponent();
            _device = device;
            _vm = new ViosoDevicePropertyVM(device);
            _vm.CommandAction = On_CommandAction;
            DataContext = _vm;
        }

        private bool On_CommandAction(string cmdKey, ViosoDevicePropertyVM sender)
        {
            // Keys other than save and cancel are ignored, and the method returns true in every
            // case.
            switch (cmdKey)
            {
                case "CmdSave":
                    _vm.Save();
                    // Setting DialogResult closes a dialog shown with ShowDialog and hands the
                    // value back to its caller.
                    DialogResult = true;
                    break;
                case "CmdCancel":
                    _vm.Cancel();
                    DialogResult = false;
                    break;
            }

            return true;
        }
    }
}
