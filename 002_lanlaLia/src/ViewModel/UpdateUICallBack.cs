/*
 * Declares a delegate type that takes no arguments and returns nothing.
 */
namespace lanlaLia.ViewModel
{
    public delegate void UpdateUICallBack();
}
