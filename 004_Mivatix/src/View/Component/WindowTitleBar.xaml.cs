/*
 * Provides a title bar control whose text is a dependency property and which lets the user drag
 * its host window. When its Loaded handler runs, it finds the containing window once and skips
 * this step in the designer. While the left button is held, mouse moves then call DragMove on that
 * window, but only from the second such move on, because the first move just arms the drag.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Mivatix.View.Component;

/// <summary>
/// Interaction logic for WindowTitleBar.xaml
/// </summary>
public partial class WindowTitleBar : UserControl
{
    public static readonly DependencyProperty TitleTextProperty =
        DependencyProperty.Register("TitleText", typeof(string),
        typeof(WindowTitleBar), new PropertyMetadata(""));
    
    private Boolean _isInitialized = false;
    private Window _parentWnd = null;
    private Boolean _isMouseDownOnMove = false;

    public WindowTitleBar()
    {
        InitializeComponent();
        _isInitialized = false;
    }

    public String TitleText
    {
        get { return (String)GetValue(TitleTextProperty); }
        set { SetValue(TitleTextProperty, value); }
    }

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
        // GetWindow yields null when the control is not yet inside a window; the flag then stays
        // false, so a later Loaded retries.
        _parentWnd = Window.GetWindow(this);
        if (_parentWnd == null)
        {
            return;
        }
        _isInitialized = true;
    }

    private void On_MouseMove(object sender, MouseEventArgs e)
    {
        if (e.LeftButton == MouseButtonState.Pressed)
        {
            if(_isMouseDownOnMove == true)
            {
                _parentWnd.DragMove();
            }
            else
            {
                _isMouseDownOnMove = true;
            }
        }
        else
        {
            _isMouseDownOnMove = false;
        }
    }
}
