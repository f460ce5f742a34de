/*
 * Holds the state for a dialog that lists devices with errors: a title, a note, a DeviceVM
 * collection with a collection view over it, and one visibility flag for each column or button the
 * dialog can show. Every flag starts Collapsed, so a caller has to set to Visible each part it
 * wants shown. The collection is registered with WPF binding synchronization under a private lock
 * object, so bound controls can coexist with writers that take the same lock. Each setter raises
 * PropertyChanged with its own property name.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Data;
using lanlaLia.Common;

namespace lanlaLia.ViewModel
{
    public class ErrorListDialogVM : ViewModelBase
    {
        private string _title;
        private string _note;
        
        private ObservableCollection<DeviceVM> _errorDeviceColle;
        private Visibility _deviceNameVisibility;
        private Visibility _groupNameVisibility;
        private Visibility _brandVisibility;
        private Visibility _ipAddressVisibility;
        private Visibility _macAddressVisibility;
        private Visibility _modelNumberTextVisibility;
        private Visibility _protocolTextVisibility;
        private Visibility _errorTextVisibility;
        private Visibility _jsonRpcFeatureSupportVisibility;
        private Visibility _jsonRpcPasswordVisibility;
        private Visibility _cancelButtonVisibility;
        /// <summary>
        /// Lock registered for _errorDeviceColle in the constructor; any thread that changes the
        /// collection away from the UI thread must lock on this same object for WPF to coordinate
        /// its reads.
        /// </summary>
        private object _lockErrorDeviceColleObj = new object();

        public ErrorListDialogVM()
        {
            // Every element starts hidden, so a dialog shows only the columns and buttons its
            // caller switches to Visible.
            this.DeviceNameVisibility = Visibility.Collapsed;
            this.GroupNameVisibility = Visibility.Collapsed;
            this.BrandVisibility = Visibility.Collapsed;
            this.IpAddressVisibility = Visibility.Collapsed;
            this.MacAddressVisibility = Visibility.Collapsed;
            this.ModelNumberTextVisibility = Visibility.Collapsed;
            this.ProtocolTextVisibility = Visibility.Collapsed;
            this.ErrorTextVisibility = Visibility.Collapsed;
            this.JsonRpcFeatureSupportVisibility = Visibility.Collapsed;
            this.JsonRpcPasswordVisibility = Visibility.Collapsed;
            this.CancelButtonVisibility = Visibility.Collapsed;

            _errorDeviceColle = new ObservableCollection<DeviceVM>();
            // GetDefaultView returns the default view shared by all bindings to this collection
            // instance, so sorting, filtering or grouping set on this view also applies to
            // controls bound to the collection directly.
            this.ErrorDeviceCollectionView = CollectionViewSource.GetDefaultView(_errorDeviceColle);
            // Registration is tied to this one collection instance and takes effect once the
            // collection exists.
            BindingOperations.EnableCollectionSynchronization(_errorDeviceColle, _lockErrorDeviceColleObj);
        }

        public string Title
        {
            get { return _title; }
            set
            {
                _title = value;
                // Title, Note and the first eight visibility setters raise the notice on every
                // assignment, even when the value is unchanged.
                RaisePropertyChanged("Title");
            }
        }
        public string Note
        {
            get { return _note; }
            set
            {
                _note = value;
                RaisePropertyChanged("Note");
            }
        }

        public ObservableCollection<DeviceVM> ErrorDeviceColle
        {
            get { return _errorDeviceColle; }
            // Assigning a new collection raises a notice for this property only;
            // ErrorDeviceCollectionView and the lock registration stay attached to the collection
            // created in the constructor.
            set
            {
                _errorDeviceColle = value;
                RaisePropertyChanged("ErrorDeviceColle");
            }
        }
        
        public ICollectionView ErrorDeviceCollectionView { get; private set; }
        
        public Visibility DeviceNameVisibility
        {
            get { return _deviceNameVisibility; }
            set
            {
                _deviceNameVisibility = value;
                RaisePropertyChanged("DeviceNameVisibility");
            }
        }

        public Visibility GroupNameVisibility
        {
            get { return _groupNameVisibility; }
            set
            {
                _groupNameVisibility = value;
                RaisePropertyChanged("GroupNameVisibility");
            }
        }

        public Visibility BrandVisibility
        {
            get { return _brandVisibility; }
            set
            {
                _brandVisibility = value;
                RaisePropertyChanged("BrandVisibility");
            }
        }
        
        public Visibility IpAddressVisibility
        {
            get { return _ipAddressVisibility; }
            set
            {
                _ipAddressVisibility = value;
                RaisePropertyChanged("IpAddressVisibility");
            }
        }

        public Visibility MacAddressVisibility
        {
            get { return _macAddressVisibility; }
            set
            {
                _macAddressVisibility = value;
                RaisePropertyChanged("MacAddressVisibility");
            }
        }
        
        public Visibility ModelNumberTextVisibility
        {
            get { return _modelNumberTextVisibility; }
            set
            {
                _modelNumberTextVisibility = value;
                RaisePropertyChanged("ModelNumberTextVisibility");
            }
        }

        public Visibility ProtocolTextVisibility
        {
            get { return _protocolTextVisibility; }
            set
            {
                _protocolTextVisibility = value;
                RaisePropertyChanged("ProtocolTextVisibility");
            }
        }

        public Visibility ErrorTextVisibility
        {
            get { return _errorTextVisibility; }
            set
            {
                _errorTextVisibility = value;
                RaisePropertyChanged("ErrorTextVisibility");
            }
        }
        
        public Visibility JsonRpcFeatureSupportVisibility
        {
            get { return _jsonRpcFeatureSupportVisibility; }
            set
            {
                // The last three visibility setters compare first, so assigning the current value
                // raises no notice.
                if (_jsonRpcFeatureSupportVisibility != value)
                {
                    _jsonRpcFeatureSupportVisibility = value;
                    RaisePropertyChanged(nameof(JsonRpcFeatureSupportVisibility));
                }
            }
        }

        public Visibility JsonRpcPasswordVisibility
        {
            get { return _jsonRpcPasswordVisibility; }
            set
            {
                if (_jsonRpcPasswordVisibility != value)
                {
                    _jsonRpcPasswordVisibility = value;
                    RaisePropertyChanged(nameof(JsonRpcPasswordVisibility));
                }
            }
        }

        public Visibility CancelButtonVisibility
        {
            get { return _cancelButtonVisibility; }
            set
            {
                if (_cancelButtonVisibility != value)
                {
                    _cancelButtonVisibility = value;
                    RaisePropertyChanged(nameof(CancelButtonVisibility));
                }
            }
        }
    }
}
