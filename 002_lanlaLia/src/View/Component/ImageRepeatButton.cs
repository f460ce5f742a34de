using System.Windows.Controls.Primitives;

namespace lanlaLia.View.Component
{
    /// <summary>
    /// A RepeatButton used for the scroll arrows of the favourites and map header strips; it
    /// keeps raising Click while it is held down.
    /// </summary>
    public class ImageRepeatButton : RepeatButton
    {
    }
}
