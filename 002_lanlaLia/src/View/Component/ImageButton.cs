using System.Windows.Controls;

namespace lanlaLia.View.Component
{
    /// <summary>
    /// The toolbar button (an icon, or its text while no icon is set). It stays a Button, so
    /// handlers may compare the sender with any Button; its look comes from the ImageButton
    /// style in App.xaml.
    /// </summary>
    public class ImageButton : Button
    {
    }
}
