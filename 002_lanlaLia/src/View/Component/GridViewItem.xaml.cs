using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using lanlaLia.Interface;
using lanlaLia.Model;
using lanlaLia.ViewModel;

namespace lanlaLia.View.Component
{
    public delegate void GridViewItemControlButtonClickedDelegate(GridViewItem sender, DeviceVM device, CommandFromEnumerator.CommandEnum cmd, string parameter);

    /// <summary>
    /// One device tile of the grid and map views (DataContext: DeviceVM). Its buttons raise
    /// ControlButtonClicked with the command; an input source passes "header,tag".
    /// </summary>
    public partial class GridViewItem : UserControl
    {
        public static readonly DependencyProperty IsMapViewItemProperty =
            DependencyProperty.Register("IsMapViewItem", typeof(bool), typeof(GridViewItem), new UIPropertyMetadata(false));

        public event GridViewItemControlButtonClickedDelegate ControlButtonClicked;

        public GridViewItem()
        {
            InitializeComponent();
        }

        /// <summary>
        /// True when the tile sits on a map; the map hides the selection box.
        /// </summary>
        public bool IsMapViewItem
        {
            get { return (bool)GetValue(IsMapViewItemProperty); }
            set
            {
                SetValue(IsMapViewItemProperty, value);
                CKB_Select.Visibility = value ? Visibility.Collapsed : Visibility.Visible;
            }
        }

        private void On_ControlButton_Click(object sender, RoutedEventArgs e)
        {
            CommandFromEnumerator.CommandEnum cmd;
            if (Enum.TryParse((string)((Button)sender).Tag, out cmd))
                ControlButtonClicked?.Invoke(this, DataContext as DeviceVM, cmd, null);
        }

        private void On_BTN_Input_Click(object sender, RoutedEventArgs e)
        {
            CM_InputSource.Items.Clear();
            foreach (InputSourceEnum source in InputSourceEnumerator.CreateInputSourceHeaderList())
            {
                MenuItem item = new MenuItem();
                item.Header = InputSourceEnumerator.GetString(source);
                item.Tag = InputSourceEnumerator.ConvertWriteNumber(source).ToString();
                item.Click += On_InputSourceItem_Click;
                CM_InputSource.Items.Add(item);
            }

            CM_InputSource.PlacementTarget = BTN_Input;
            CM_InputSource.Placement = PlacementMode.Bottom;
            CM_InputSource.IsOpen = true;
        }

        private void On_InputSourceItem_Click(object sender, RoutedEventArgs e)
        {
            MenuItem item = (MenuItem)sender;
            ControlButtonClicked?.Invoke(this, DataContext as DeviceVM, CommandFromEnumerator.CommandEnum.InputSource,
                item.Header + "," + item.Tag);
        }
    }
}
