using System.Windows.Controls;

namespace OMSGateway.View.Component.PageElement
{
    public partial class AboutPage : UserControl
    {
        public AboutPage()
        {
            InitializeComponent();
        }
    }
}
