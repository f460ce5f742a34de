/*
 * Defines a RadioButton subclass, so tabs in one group act as exclusive choices, that carries nine
 * extra brushes: a foreground, background and border brush for each of the hover, pressed and
 * disabled states. Each brush is a dependency property whose default is null, so a brush left
 * unset stays null. This class only stores the values and never reads them itself.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Interop;

namespace Mivatix.View.Component;

public partial class TabButton : RadioButton
{
    /// <summary>
    /// InitializeComponent loads the paired XAML and must run before anything touches elements
    /// declared there.
    /// </summary>
    public TabButton()
    {
        InitializeComponent();
    }

    /// <summary>
    /// The registered name must equal the wrapper property's name, because XAML setters and
    /// bindings find the property by that string; the null default means no brush.
    /// </summary>
    public static readonly DependencyProperty ForegroundHoverProperty =
        DependencyProperty.Register("ForegroundHover", typeof(Brush),
            typeof(TabButton), new UIPropertyMetadata(null));
    /// <summary>
    /// The wrapper only forwards to GetValue and SetValue because WPF sets values from XAML, styles
    /// and bindings directly and skips this getter and setter, so any logic added here would not
    /// run for them.
    /// </summary>
    public Brush ForegroundHover
    {
        get { return (Brush)GetValue(ForegroundHoverProperty); }
        set { SetValue(ForegroundHoverProperty, value); }
    }

    /// <summary>
    /// Same pattern for the pressed state; null until assigned.
    /// </summary>
    public static readonly DependencyProperty ForegroundPressProperty =
        DependencyProperty.Register("ForegroundPress", typeof(Brush),
            typeof(TabButton), new UIPropertyMetadata(null));
    public Brush ForegroundPress
    {
        get { return (Brush)GetValue(ForegroundPressProperty); }
        set { SetValue(ForegroundPressProperty, value); }
    }

    /// <summary>
    /// Same pattern for the disabled state.
    /// </summary>
    public static readonly DependencyProperty ForegroundDisableProperty =
        DependencyProperty.Register("ForegroundDisable", typeof(Brush),
            typeof(TabButton), new UIPropertyMetadata(null));
    public Brush ForegroundDisable
    {
        get { return (Brush)GetValue(ForegroundDisableProperty); }
        set { SetValue(ForegroundDisableProperty, value); }
    }

    /// <summary>
    /// Background brushes follow the same pattern for hover.
    /// </summary>
    public static readonly DependencyProperty BackgroundHoverProperty =
        DependencyProperty.Register("BackgroundHover", typeof(Brush),
            typeof(TabButton), new UIPropertyMetadata(null));
    public Brush BackgroundHover
    {
        get { return (Brush)GetValue(BackgroundHoverProperty); }
        set { SetValue(BackgroundHoverProperty, value); }
    }

    /// <summary>
    /// Background brush for the pressed state.
    /// </summary>
    public static readonly DependencyProperty BackgroundPressProperty =
        DependencyProperty.Register("BackgroundPress", typeof(Brush),
            typeof(TabButton), new UIPropertyMetadata(null));
    public Brush BackgroundPress
    {
        get { return (Brush)GetValue(BackgroundPressProperty); }
        set { SetValue(BackgroundPressProperty, value); }
    }

    /// <summary>
    /// Background brush for the disabled state.
    /// </summary>
    public static readonly DependencyProperty BackgroundDisableProperty =
        DependencyProperty.Register("BackgroundDisable", typeof(Brush),
            typeof(TabButton), new UIPropertyMetadata(null));
    public Brush BackgroundDisable
    {
        get { return (Brush)GetValue(BackgroundDisableProperty); }
        set { SetValue(BackgroundDisableProperty, value); }
    }

    /// <summary>
    /// Border brushes follow the same pattern for hover.
    /// </summary>
    public static readonly DependencyProperty BorderBrushHoverProperty =
        DependencyProperty.Register("BorderBrushHover", typeof(Brush),
            typeof(TabButton), new UIPropertyMetadata(null));
    public Brush BorderBrushHover
    {
        get { return (Brush)GetValue(BorderBrushHoverProperty); }
        set { SetValue(BorderBrushHoverProperty, value); }
    }

    /// <summary>
    /// Border brush for the pressed state.
    /// </summary>
    public static readonly DependencyProperty BorderBrushPressProperty =
        DependencyProperty.Register("BorderBrushPress", typeof(Brush),
            typeof(TabButton), new UIPropertyMetadata(null));
    public Brush BorderBrushPress
    {
        get { return (Brush)GetValue(BorderBrushPressProperty); }
        set { SetValue(BorderBrushPressProperty, value); }
    }

    /// <summary>
    /// Border brush for the disabled state.
    /// </summary>
    public static readonly DependencyProperty BorderBrushDisableProperty =
        DependencyProperty.Register("BorderBrushDisable", typeof(Brush),
            typeof(TabButton), new UIPropertyMetadata(null));
    public Brush BorderBrushDisable
    {
        get { return (Brush)GetValue(BorderBrushDisableProperty); }
        set { SetValue(BorderBrushDisableProperty, value); }
    }
}
