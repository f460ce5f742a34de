using Mivatix.Utility.View.ViewModel;
using OMSGateway.Model;
using OMSGateway.View.ViewModel;

namespace OMSGateway.View.Component.PageElement
{
    /// <summary>
    /// What the About page shows: version, gateway identity and the account it runs for.
    /// </summary>
    public class AboutPageVM : BaseVM
    {
        public AboutPageVM(UserSettingsVM usVM, RegistryVM registryVM)
        {
            UsVM = usVM;
            RegistryVM = registryVM;
        }

        public UserSettingsVM UsVM { get; }
        public RegistryVM RegistryVM { get; }
        public string SoftwareVersion => GlobalVariable.SoftwareVersion;
    }
}
