using System.Windows.Controls;

namespace lanlaLia.View.Component
{
    /// <summary>
    /// The dialogs' text button (OK, Cancel, Add...). It is a plain Button; its look comes from
    /// the HighlightButton style in App.xaml.
    /// </summary>
    public class HighlightButton : Button
    {
    }
}
