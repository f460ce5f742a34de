namespace lanlaLia.View.Component
{
    /// <summary>
    /// The view offers three zoom choices: fill the area, show at original size, or use a custom
    /// zoom level.
    /// </summary>
    public enum ZoomBoxModes
    {
        Fill,
        Original,
        Custom
    }

    public enum ZoomViewModifierMode
    {
        None,
        Pan
    }
}
