/*
 * Extends RadioButton with nine brush dependency properties covering foreground, background and
 * border for the hover, press and disabled states. Each is registered with a null default and
 * wrapped by a CLR property that only calls GetValue and SetValue. Nothing in this code-behind
 * reacts to a change, so the values are simply stored on the control where a style or template can
 * bind to them. Being a RadioButton, the tab gets mutual exclusion of IsChecked within its group
 * from the base class.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace lanlaLia.View.Component
{
    public partial class TabButton : RadioButton
	{
	    /// <summary>
	    /// Registered with UIPropertyMetadata and a null default, so an unset hover foreground
	    /// reads back as null rather than falling back to Foreground.
	    /// </summary>
	    public static readonly DependencyProperty ForegroundHoverProperty = DependencyProperty.Register("ForegroundHover", typeof(Brush), typeof(TabButton), new UIPropertyMetadata(null));
	    /// <summary>
	    /// XAML setters and bindings go straight to the dependency property and bypass this
	    /// wrapper, so logic added here would not run for them.
	    /// </summary>
	    public Brush ForegroundHover
	    {
	        get
	        {
	            return (Brush)this.GetValue(ForegroundHoverProperty);
	        }
	        set
	        {
	            this.SetValue(ForegroundHoverProperty, value);
	        }
	    }

        public static readonly DependencyProperty ForegroundPressProperty = DependencyProperty.Register("ForegroundPress", typeof(Brush), typeof(TabButton), new UIPropertyMetadata(null));
		public Brush ForegroundPress
		{
			get 
			{
				return (Brush)GetValue(ForegroundPressProperty);
			}
			set 
			{
				SetValue(ForegroundPressProperty, value);
			}
		}

		public static readonly DependencyProperty ForegroundDisableProperty = DependencyProperty.Register("ForegroundDisable", typeof(Brush), typeof(TabButton), new UIPropertyMetadata(null));
		public Brush ForegroundDisable
		{
			get 
			{
				return (Brush)GetValue(ForegroundDisableProperty);
			}
			set 
			{
				SetValue(ForegroundDisableProperty, value);
			}
		}

		/// <summary>
		/// Background counterparts of the foreground brushes above, with the same null default and
		/// plain wrappers.
		/// </summary>
		public static readonly DependencyProperty BackgroundHoverProperty = DependencyProperty.Register("BackgroundHover", typeof(Brush), typeof(TabButton), new UIPropertyMetadata(null));
		public Brush BackgroundHover
		{
			get 
			{
				return (Brush)GetValue(BackgroundHoverProperty);
			}
			set 
			{
				SetValue(BackgroundHoverProperty, value);
			}
		}

		public static readonly DependencyProperty BackgroundPressProperty = DependencyProperty.Register("BackgroundPress", typeof(Brush), typeof(TabButton), new UIPropertyMetadata(null));
		public Brush BackgroundPress
		{
			get 
			{
				return (Brush)GetValue(BackgroundPressProperty);
			}
			set 
			{
				SetValue(BackgroundPressProperty, value);
			}
		}

		public static readonly DependencyProperty BackgroundDisableProperty = DependencyProperty.Register("BackgroundDisable", typeof(Brush), typeof(TabButton), new UIPropertyMetadata(null));
		public Brush BackgroundDisable
		{
			get 
			{
				return (Brush)GetValue(BackgroundDisableProperty);
			}
			set 
			{
				SetValue(BackgroundDisableProperty, value);
			}
		}

		/// <summary>
		/// Border brushes follow the same pattern; none of the nine properties has a change
		/// callback or coercion.
		/// </summary>
		public static readonly DependencyProperty BorderBrushHoverProperty = DependencyProperty.Register("BorderBrushHover", typeof(Brush), typeof(TabButton), new UIPropertyMetadata(null));
		public Brush BorderBrushHover
		{
			get 
			{
				return (Brush)GetValue(BorderBrushHoverProperty);
			}
			set 
			{
				SetValue(BorderBrushHoverProperty, value);
			}
		}

		public static readonly DependencyProperty BorderBrushPressProperty = DependencyProperty.Register("BorderBrushPress", typeof(Brush), typeof(TabButton), new UIPropertyMetadata(null));
		public Brush BorderBrushPress
		{
			get 
			{
				return (Brush)GetValue(BorderBrushPressProperty);
			}
			set 
			{
				SetValue(BorderBrushPressProperty, value);
			}
		}

		public static readonly DependencyProperty BorderBrushDisableProperty = DependencyProperty.Register("BorderBrushDisable", typeof(Brush), typeof(TabButton), new UIPropertyMetadata(null));
		public Brush BorderBrushDisable
		{
			get 
			{
				return (Brush)GetValue(BorderBrushDisableProperty);
			}
			set 
			{
				SetValue(BorderBrushDisableProperty, value);
			}
		}

        public TabButton()
        {
            this.InitializeComponent();
        }
    }
}
