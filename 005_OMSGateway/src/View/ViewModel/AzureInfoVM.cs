/*
 * Exposes an AzureInfo model to bindings. Connection status and last update time pass straight
 * through to the model, while the immediate-creation flag lives on the view model and starts as
 * true.
 */
using OMSGateway.Model.Data;
using Mivatix.Utility.View.ViewModel;
using OMSGateway.Model.Azure;

namespace OMSGateway.View.ViewModel
{
    public class AzureInfoVM : BaseVM
    {
        private AzureInfo Model { get; set; }
        internal bool _IsCreateAzureImmediately { get; set; }

        public AzureInfoVM()
        {
            Model = new AzureInfo();
            IsCreateAzureImmediately = true;
        }

        public bool IsCreateAzureImmediately
        {
            get { return _IsCreateAzureImmediately; }
            set
            {
                // Notifies on every set, even when the value is unchanged.
                _IsCreateAzureImmediately = value;
                OnPropertyChange(nameof(IsCreateAzureImmediately));
            }
        }

        public CusAzureConnectionStatus ConnectionStatus
        {
            get { return Model.ConnectionStatus; }
            set
            {
                Model.ConnectionStatus = value;
                OnPropertyChange(nameof(ConnectionStatus));
                // EnableWhenConnStatusConnected is computed from ConnectionStatus, so it must be
                // notified here too, or bound controls would keep a stale enabled state.
                OnPropertyChange(nameof(EnableWhenConnStatusConnected));
            }
        }
        public bool EnableWhenConnStatusConnected
        {
            get
            {
                return ConnectionStatus == CusAzureConnectionStatus.Connected;
            }
        }

        public string LastUpdateTime
        {
            get { return Model.LastUpdateTime; }
            set
            {
                Model.LastUpdateTime = value;
                OnPropertyChange(nameof(LastUpdateTime));
            }
        }
    }
}
