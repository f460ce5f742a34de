/*
 * Startup options for taskbar mode, language and account. An account counts as given only when its
 * id has non-whitespace text.
 */
namespace OMSGateway.Model.Data
{
    class ArgSettings
    {
        internal bool InitTaskbarMode { get; set; }
        internal string InitLang { get; set; }
        internal string InitAccountId { get; set; }
        internal string InitAccountEmail { get; set; }
        internal bool HasAccountId => !string.IsNullOrWhiteSpace(InitAccountId);

        internal ArgSettings()
        {
            InitTaskbarMode = false;
            InitLang = string.Empty;
        }
    }
}
