/*
 * Holds four strings given at construction and exposes them read-only. There are no setters and no
 * change notices, so the values stay fixed for the object's life.
 */
using Mivatix.Utility.View.ViewModel;

namespace OMSGateway.View.ViewModel
{
    public class RegistryVM : BaseVM
    {
        private string _WrkDir { get; set; }
        public string WrkDir => _WrkDir;

        private string _GatewayGuid { get; set; }
        public string GatewayGuid => _GatewayGuid;

        private string _InitAccountId { get; set; }
        public string InitAccountId => _InitAccountId;

        private string _InitAccountEmail { get; set; }
        public string InitAccountEmail => _InitAccountEmail;

        /// <summary>
        /// Each value is stored as passed, null included.
        /// </summary>
        public RegistryVM(string wrkDir, string gatewayGuid, string initAccountId, string initAccountEmail)
        {
            _WrkDir = wrkDir;
            _GatewayGuid = gatewayGuid;
            _InitAccountId = initAccountId;
            _InitAccountEmail = initAccountEmail;
        }
    }
}
