using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace Mivatix.View.Component;

/// <summary>
/// Minimize, maximize/restore and close buttons for the window that holds this control.
/// </summary>
public partial class WindowButtons : UserControl
{
    private Boolean _isInitialized = false;
    private Window _parentWnd = null;
    /// <summary>
    /// Runs instead of closing the window once SetNewCloseEvent has set it.
    /// </summary>
    private Action _closeAction = null;

    public WindowButtons()
    {
        InitializeComponent();
        _isInitialized = false;
    }

    /// <summary>
    /// The close button runs closeAction instead of closing the window.
    /// </summary>
    public void SetNewCloseEvent(Action closeAction)
    {
        _closeAction = closeAction;
    }

    /// <summary>
    /// Loaded can fire more than once, so the window is looked up only once; outside a Window a
    /// later Loaded tries again.
    /// </summary>
    private void On_Loaded(Object sender, RoutedEventArgs e)
    {
        if (DesignerProperties.GetIsInDesignMode(this) == true)
        {
            return;
        }

        if (_isInitialized == true)
        {
            return;
        }
        _parentWnd = Window.GetWindow(this);
        if (_parentWnd == null)
        {
            return;
        }
        _parentWnd.StateChanged += On_ParentWindow_StateChanged;
        On_ParentWindow_StateChanged(_parentWnd, EventArgs.Empty);
        _isInitialized = true;
    }

    private void On_WinButton_Click(object sender, RoutedEventArgs e)
    {
        if (_parentWnd == null)
            return;

        if (sender == BTN_WinClose)
        {
            if (_closeAction != null)
                _closeAction();
            else
                _parentWnd.Close();
        }
        else if (sender == BTN_WinMax)
        {
            _parentWnd.WindowState = _parentWnd.WindowState == WindowState.Maximized
                ? WindowState.Normal
                : WindowState.Maximized;
        }
        else if (sender == BTN_WinMin)
        {
            _parentWnd.WindowState = WindowState.Minimized;
        }
    }

    /// <summary>
    /// Shows the restore glyph while the window is maximized and the maximize glyph otherwise.
    /// </summary>
    private void On_ParentWindow_StateChanged(object sender, EventArgs e)
    {
        bool isMax = _parentWnd.WindowState == WindowState.Maximized;
        BTN_WinMax.Content = isMax ? "\uE923" : "\uE922";
        BTN_WinMax.ToolTip = isMax ? "Restore" : "Maximize";
    }
}
