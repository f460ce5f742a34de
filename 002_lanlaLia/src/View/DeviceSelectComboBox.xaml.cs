/*
 * A user control that offers a searchable drop-down of SelectDeviceItem entries. ItemsSource holds
 * the full list and SearchedItemsSource the filtered one. When the search box gets focus the popup
 * opens and the list is filtered, and each text change filters again by substring match on Name.
 * Both collections are dependency properties whose change callbacks move a CollectionChanged
 * subscription from the old collection to the new one. Changing a select checkbox raises the
 * bubbling SelectedItemChanged routed event, whose args carry no item.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace lanlaLia.View
{
    /// <summary>
    /// DeviceSelectComboBox.xaml 的互動邏輯
    /// </summary>
    public partial class DeviceSelectComboBox : UserControl
    {
        /// <summary>
        /// Bubble routing lets elements above this control handle the event through AddHandler or
        /// the CLR event below.
        /// </summary>
        public static readonly RoutedEvent SelectedItemChangedEvent =
                                    EventManager.RegisterRoutedEvent(
                                    name: "SelectedItemChanged",
                                    routingStrategy: RoutingStrategy.Bubble,
                                    handlerType: typeof(RoutedEventHandler),
                                    ownerType: typeof(DeviceSelectComboBox));
        /// <summary>
        /// Every assignment runs OnItemsSourcePropertyChanged, including the first one, when the
        /// old value is null.
        /// </summary>
        public static readonly DependencyProperty ItemsSourceProperty
                            = DependencyProperty.Register(
                            name: nameof(ItemsSource),
                            propertyType: typeof(System.Collections.ObjectModel.ObservableCollection<lanlaLia.ViewModel.SelectDeviceItem>),
                            ownerType: typeof(DeviceSelectComboBox),
                            typeMetadata: new PropertyMetadata(new PropertyChangedCallback(OnItemsSourcePropertyChanged)));
        public static readonly DependencyProperty SearchedItemsSourceProperty
                            = DependencyProperty.Register(
                            name: nameof(SearchedItemsSource),
                            propertyType: typeof(System.Collections.ObjectModel.ObservableCollection<lanlaLia.ViewModel.SelectDeviceItem>),
                            ownerType: typeof(DeviceSelectComboBox),
                            typeMetadata: new PropertyMetadata(new PropertyChangedCallback(OnSearchedItemsSourcePropertyChanged)));
        /// <summary>
        /// The CLR wrapper lets handlers be attached with += while the routed event system stores
        /// them.
        /// </summary>
        public event RoutedEventHandler SelectedItemChanged
        {
            add { AddHandler(SelectedItemChangedEvent, value); }
            remove { RemoveHandler(SelectedItemChangedEvent, value); }
        }
        /// <summary>
        /// The callback must be static for the metadata, so it forwards to the instance; the ?.
        /// skips any sender that is not this control.
        /// </summary>
        private static void OnItemsSourcePropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {

            (sender as DeviceSelectComboBox)?.OnItemsSourceChanged(
                            (System.Collections.ObjectModel.ObservableCollection<lanlaLia.ViewModel.SelectDeviceItem>)e.OldValue,
                            (System.Collections.ObjectModel.ObservableCollection<lanlaLia.ViewModel.SelectDeviceItem>)e.NewValue);
        }
        private static void OnSearchedItemsSourcePropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            DeviceSelectComboBox comboBox = sender as DeviceSelectComboBox;
            if (comboBox != null) comboBox.OnSearchedItemsSourceChanged((System.Collections.ObjectModel.ObservableCollection<lanlaLia.ViewModel.SelectDeviceItem>)e.OldValue, (System.Collections.ObjectModel.ObservableCollection<lanlaLia.ViewModel.SelectDeviceItem>)e.NewValue);
        }

        public DeviceSelectComboBox()
        {
            InitializeComponent();
            // Assigned here so that UpdateSearchedItem has a collection to clear and fill; the
            // assignment also runs the change callback and subscribes to it.
            SearchedItemsSource = new System.Collections.ObjectModel.ObservableCollection<lanlaLia.ViewModel.SelectDeviceItem>();
        }
        public System.Collections.ObjectModel.ObservableCollection<lanlaLia.ViewModel.SelectDeviceItem> ItemsSource
        {
            // Bindings call SetValue directly and bypass these wrappers, so any change logic
            // belongs in the callbacks, not in the getters or setters.
            get { return (System.Collections.ObjectModel.ObservableCollection<lanlaLia.ViewModel.SelectDeviceItem>)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }
        public System.Collections.ObjectModel.ObservableCollection<lanlaLia.ViewModel.SelectDeviceItem> SearchedItemsSource
        {
            get { return (System.Collections.ObjectModel.ObservableCollection<lanlaLia.ViewModel.SelectDeviceItem>)GetValue(SearchedItemsSourceProperty); }
            set { SetValue(SearchedItemsSourceProperty, value); }
        }

        /// <summary>
        /// Rebuilds the filtered list from ItemsSource on every call, so ItemsSource must be set
        /// first. IndexOf(string) is case-sensitive and culture-based. Empty search text matches
        /// every item, because IndexOf returns 0. Example: with items "Proj-A" and "proj-b", the
        /// text "Proj" keeps only "Proj-A".
        /// </summary>
        private void UpdateSearchedItem()
        {
            string searchString = this.TXTBOX_Search.Text;
            // Clear and Add change the same instance, so anything bound to SearchedItemsSource
            // sees the change without a property change.
            this.SearchedItemsSource.Clear();
            foreach (var device in this.ItemsSource)
            {
                if (device.Name.IndexOf(searchString) >= 0)
                {
                    this.SearchedItemsSource.Add(device);
                }
            }
        }

        private void OnItemsSourceChanged(System.Collections.ObjectModel.ObservableCollection<lanlaLia.ViewModel.SelectDeviceItem> oldValue, System.Collections.ObjectModel.ObservableCollection<lanlaLia.ViewModel.SelectDeviceItem> newValue)
        {
            // An ObservableCollection converts implicitly to the interface; a null old value on
            // the first set skips the unsubscribe.
            System.Collections.Specialized.INotifyCollectionChanged oldCollection = oldValue;
            if (oldCollection != null)
                oldCollection.CollectionChanged -= OnItemsCollectionChanged;
            System.Collections.Specialized.INotifyCollectionChanged newCollection = newValue;
            if (newCollection != null)
                newCollection.CollectionChanged += OnItemsCollectionChanged;

        }

        private void OnSearchedItemsSourceChanged(System.Collections.ObjectModel.ObservableCollection<lanlaLia.ViewModel.SelectDeviceItem> oldValue, System.Collections.ObjectModel.ObservableCollection<lanlaLia.ViewModel.SelectDeviceItem> newValue)
        {
            // The same subscription swap as for ItemsSource, applied to the filtered collection.
            System.Collections.Specialized.INotifyCollectionChanged oldCollection = oldValue;
            if (oldCollection != null)
                oldCollection.CollectionChanged -= OnItemsCollectionChanged;
            System.Collections.Specialized.INotifyCollectionChanged newCollection = newValue;
            if (newCollection != null)
                newCollection.CollectionChanged += OnItemsCollectionChanged;

        }

        private void OnItemsCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
        }
        private void On_GotFocus(object sender, RoutedEventArgs e)
        {
            // GotFocus bubbles up from every child, so only focus that arrives on the search box
            // opens the list.
            if (e.OriginalSource == this.TXTBOX_Search)
            {
                // Filtering only when the popup opens means refocusing while it is already open
                // does not rebuild the list; typing filters through TextChanged instead.
                if (this.POP_DeviceList.IsOpen == false)
                {
                    this.POP_DeviceList.IsOpen = true;
                    UpdateSearchedItem();
                }
            }
        }

        private void On_LostFocus(object sender, RoutedEventArgs e)
        {
            // LostFocus bubbles from children too, so the popup closes only when focus leaves the
            // whole control, including the drop-down.
            if (!this.IsKeyboardFocusWithin && !this.POP_DeviceList.IsKeyboardFocusWithin)
                this.POP_DeviceList.IsOpen = false;
        }

        private void On_TXTBOX_Search_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Each text change rebuilds the whole filtered list from scratch.
            this.UpdateSearchedItem();
        }

        private void On_CKB_Select_CheckedChanged(object sender, RoutedEventArgs e)
        {
            // RaiseEvent sets this control as the source; the args carry neither the item nor its
            // checked state.
            this.RaiseEvent(new RoutedEventArgs(SelectedItemChangedEvent));
        }
    }
}
