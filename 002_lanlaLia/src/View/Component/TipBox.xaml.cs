/*
 * Tooltip-style box whose arrow side and horizontal arrow offset are exposed as dependency
 * properties; the code-behind only stores them and reacts to neither.
 */
using System.Windows;
using System.Windows.Controls;

namespace lanlaLia.View.Component
{
    public partial class TipBox : UserControl
    {
        public static readonly DependencyProperty ArrowDirectionProperty = DependencyProperty.Register("ArrowDirection", typeof(ArrowDirections), typeof(TipBox), new PropertyMetadata(ArrowDirections.Up));
        /// <summary>
        /// The default is written 0.0 because a dependency property default must match the
        /// registered type exactly; an int 0 would fail registration for a double property.
        /// </summary>
        public static readonly DependencyProperty ArrowHorizontalPositionProperty = DependencyProperty.Register("ArrowHorizontalPosition", typeof(double), typeof(TipBox), new PropertyMetadata(0.0));

        public ArrowDirections ArrowDirection
        {
            get
            {
                return (ArrowDirections)this.GetValue(ArrowDirectionProperty);
            }

            set
            {
                this.SetValue(ArrowDirectionProperty, value);
            }
        }

        public double ArrowHorizontalPosition
        {
            get
            {
                return (double)this.GetValue(ArrowHorizontalPositionProperty);
            }

            set
            {
                this.SetValue(ArrowHorizontalPositionProperty, value);
            }
        }

        /// <summary>
        /// Up is the first member and also the registered default for ArrowDirection.
        /// </summary>
        public enum ArrowDirections
        {
            Up,
            Down,
            Left,
            Right
        };

        public TipBox()
        {
            this.InitializeComponent();
        }
    }
}
