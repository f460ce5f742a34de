using Mivatix.Utility.View.ViewModel;

namespace OMSGateway.View.Component
{
    /// <summary>
    /// Input of the pair dialog: the pair code from the cloud portal and the name to register.
    /// </summary>
    public class PairCloudViewVM : BaseVM
    {
        private string _GatewayName = string.Empty;
        public string GatewayName
        {
            get { return _GatewayName; }
            set
            {
                _GatewayName = value;
                OnPropertyChange(nameof(GatewayName));
            }
        }

        private string _PairCode = string.Empty;
        public string PairCode
        {
            get { return _PairCode; }
            set
            {
                _PairCode = value;
                OnPropertyChange(nameof(PairCode));
            }
        }
    }
}
