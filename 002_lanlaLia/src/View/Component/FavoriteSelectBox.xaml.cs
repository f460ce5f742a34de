/*
 * A user control for choosing one favorite command: power on or off, wake-on-LAN, an input source,
 * AV mute or mute. The choice is stored in a FavoriteCommandVM. On load it takes that view model
 * from the DataContext, or creates a new one, and shows either the selected-command border or the
 * select button, depending on whether FavoriteType is Empty. Each dropdown handler writes its
 * choice into the view model and then switches to the selected-command view. The clear handler
 * resets the choice and shows the select button again.
 */
using lanlaLia.Interface;
using lanlaLia.Model;
using lanlaLia.ViewModel;
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;

namespace lanlaLia.View.Component
{
    /// <summary>
    /// FavoriteSelectBox.xaml 的互動邏輯
    /// </summary>
    public partial class FavoriteSelectBox : UserControl
    {
        /// <summary>
        /// View model shared by all handlers; it stays null until On_Loaded runs, so every click
        /// handler returns early before then.
        /// </summary>
        FavoriteCommandVM _vm;

        public FavoriteSelectBox()
        {
            InitializeComponent();
        }

        private void On_InputSourceMenuItem_Initialized(object sender, EventArgs e)
        {
            MenuItem item = sender as MenuItem;

            if (item == null) { return; }

            // Existing children are removed first so that running this again does not add
            // duplicate entries.
            item.Items.Clear();

            // One submenu item is built per input source: the display string becomes the Header,
            // and the converted write number becomes the Tag, stored as a string.
            var kItems = InputSourceEnumerator.CreateInputSourceHeaderList();

            foreach (var k in kItems)
            {
                MenuItem kItem = new MenuItem();
                kItem.Header = InputSourceEnumerator.GetString(k);
                // The Tag is kept as a string because the click handler reads it back with
                // Int32.TryParse.
                kItem.Tag = InputSourceEnumerator.ConvertWriteNumber(k).ToString();
                kItem.Click += On_BTN_DropDwon_InputSource_Clicked;
                item.Items.Add(kItem);
            }
        }

        private void On_Loaded(object sender, RoutedEventArgs e)
        {
            // When DataContext is null or is not a FavoriteCommandVM, a fresh view model is used
            // so the handlers still have a target; it is not assigned back to DataContext.
            if (DataContext != null &&
                DataContext is FavoriteCommandVM switcher)
            {
                _vm = DataContext as FavoriteCommandVM;

                if (_vm == null) { return; }

                // Any FavoriteType other than Empty counts as an existing choice.
                if (_vm.FavoriteType != FavoriteEnum.Empty)
                {
                    // 如果有已指定的指令，顯示該指令
                    ShowSelectedCommand();
                }
                else
                {
                    // 否則顯示選擇部分
                    ShowSelectBox();
                }
            }
            else
            {
                _vm = new FavoriteCommandVM();
                ShowSelectBox();
            }
        }


        #region Power

        private void On_BTN_DropDwon_Power_Clicked(object sender, RoutedEventArgs e)
        {
            if (_vm == null) { return; }

            var item = sender as MenuItem;

            if (item == null) { return; }

            if (item.Tag == null) { return; }

            var tag = (string)item.Tag;

            // Tag "0" selects off and "1" selects on; any other tag leaves FavoriteType unchanged,
            // but the selected-command view is still shown.
            switch (tag)
            {
                case "0":
                    _vm.FavoriteType = FavoriteEnum.PowerOFF;
                    break;
                case "1":
                    _vm.FavoriteType = FavoriteEnum.PowerON;
                    break;
            }

            ShowSelectedCommand();
        }
        #endregion Power

        #region WOL

        private void On_BTN_DropDown_WOL_Clicked(object sender, RoutedEventArgs e)
        {
            if (_vm == null) { return; }

            _vm.FavoriteType = FavoriteEnum.WOL;

            ShowSelectedCommand();
        }

        #endregion WOL

        #region Input Source

        private void On_BTN_DropDwon_InputSource_Clicked(object sender, RoutedEventArgs e)
        {
            if (_vm == null) { return; }

            var item = sender as MenuItem;

            if (item == null) { return; }

            if (item.Tag == null) { return; }

            var data = new Dictionary<string, string>();

            data.Add("Data", item.Header.ToString());

            var tagIndex = (string)item.Tag;

            // If parsing fails, index is 0, so an unparsable Tag sets InputSourceIndex to 0.
            Int32.TryParse(tagIndex, out int index);

            _vm.FavoriteType = FavoriteEnum.InputSource;
            // FavoriteType and InputSourceIndex are set together because the index only has
            // meaning for the InputSource type.
            _vm.InputSourceIndex = index;

            ShowSelectedCommand();

        }

        #endregion Input Source

        #region AVMute

        private void On_BTN_DropDown_AVMute_Clicked(object sender, RoutedEventArgs e)
        {
            if (_vm == null) { return; }

            var item = sender as MenuItem;

            if (item == null) { return; }

            if (item.Tag == null) { return; }

            var tag = (string)item.Tag;

            // Same mapping as the power handler: "0" is off, "1" is on.
            switch (tag)
            {
                case "0":
                    _vm.FavoriteType = FavoriteEnum.AVMuteOFF;
                    break;
                case "1":
                    _vm.FavoriteType = FavoriteEnum.AVMuteON;
                    break;
            }

            ShowSelectedCommand();
        }

        #endregion AVMute

        #region Mute

        private void On_BTN_DropDown_Mute_Clicked(object sender, RoutedEventArgs e)
        {
            if (_vm == null) { return; }

            var item = sender as MenuItem;

            if (item == null) { return; }

            if (item.Tag == null) { return; }

            var tag = (string)item.Tag;

            // Same "0" off / "1" on mapping, here for mute.
            switch (tag)
            {
                case "0":
                    _vm.FavoriteType = FavoriteEnum.MuteOFF;
                    break;
                case "1":
                    _vm.FavoriteType = FavoriteEnum.MuteON;
                    break;
            }

            ShowSelectedCommand();
        }

        #endregion Mute

        private void On_BTN_Clear_Click(object sender, RoutedEventArgs e)
        {
            if (_vm == null) { return; }

            // Empty is the value On_Loaded checks, so a reloaded control shows the select button
            // again.
            _vm.FavoriteType = FavoriteEnum.Empty;

            ShowSelectBox();
        }

        private void ShowSelectBox()
        {
            // The two views are exclusive: exactly one is Visible and the other is Collapsed.
            BD_SelectedCommand.Visibility = Visibility.Collapsed;
            BTN_Select.Visibility = Visibility.Visible;
        }

        private void ShowSelectedCommand()
        {
            BD_SelectedCommand.Visibility = Visibility.Visible;
            BTN_Select.Visibility = Visibility.Collapsed;
        }
    }
}
