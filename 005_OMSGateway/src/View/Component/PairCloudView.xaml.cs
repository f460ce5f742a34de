using System.Windows.Controls;

namespace OMSGateway.View.Component
{
    public partial class PairCloudView : UserControl
    {
        public PairCloudView()
        {
            InitializeComponent();
        }
    }
}
