/*
 * Code-behind whose constructor only loads the row's XAML-defined content.
 */
using System.Windows.Controls;

namespace lanlaLia.View.Component
{
    public partial class ActiveFocusStatusRow
    {
        public ActiveFocusStatusRow()
        {
            InitializeComponent();
        }
    }
}
