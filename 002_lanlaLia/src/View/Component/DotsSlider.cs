using System.Windows.Controls;

namespace lanlaLia.View.Component
{
    /// <summary>
    /// A Slider that snaps to whole steps (the dots of the volume bar).
    /// </summary>
    public class DotsSlider : Slider
    {
        public DotsSlider()
        {
            IsSnapToTickEnabled = true;
            TickFrequency = 1;
            TickPlacement = System.Windows.Controls.Primitives.TickPlacement.BottomRight;
        }
    }
}
