/*
 * Lists lens adjustments: shifting four directions, focusing, zooming, and calibrating.
 */
namespace lanlaLia.Enums
{
    public enum LensSettingEnum
    {
        LensShiftUp,
        LensShiftDown,
        LensShiftLeft,
        LensShiftRight,
        FocusIn,
        FocusOut,
        ZoomIn,
        ZoomOut,
        Calibration
    }
}
