/*
 * Code-behind for a row control that only loads its XAML layout.
 */
namespace lanlaLia.View.Component
{
    public partial class OSDCloneStatusRow
    {
        public OSDCloneStatusRow()
        {
            this.InitializeComponent();
        }
    }
}
