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

namespace lanlaLia.View.Component
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    using lanlaLia.Model;

    /// <summary>
    /// A ContentControl that scales and pans its content: the content is drawn at
    /// (position * Zoom - Translate). The map views use it for the map, the map data dialog uses
    /// one per device tile (SetMapDeviceModel), where dragging the tile moves the device.
    /// </summary>
    public class ZoomBox : ContentControl
    {
        private readonly ScaleTransform _scale = new ScaleTransform();
        private readonly TranslateTransform _translate = new TranslateTransform();
        private MapDeviceModel _mapDevice;
        private Point? _dragStart;

        public ZoomBox()
        {
            ClipToBounds = false;
            Background = Brushes.Transparent;
            IsEnableWheelZoom = true;
        }

        public bool IsEnableWheelZoom { get; set; }

        public bool IsEnableMoveBorder { get; set; }

        public double MoveBorderExtendWidth { get; set; }

        public double MoveBorderExtendHeight { get; set; }

        public string DeviceUID { get; private set; }

        public double Zoom
        {
            get { return _scale.ScaleX; }
            set { _scale.ScaleX = _scale.ScaleY = value; }
        }

        public double TranslateX
        {
            get { return -_translate.X; }
            set { _translate.X = -value; }
        }

        public double TranslateY
        {
            get { return -_translate.Y; }
            set { _translate.Y = -value; }
        }

        protected override void OnContentChanged(object oldContent, object newContent)
        {
            base.OnContentChanged(oldContent, newContent);

            if (oldContent is UIElement oldElement)
                oldElement.RenderTransform = Transform.Identity;

            if (newContent is UIElement element)
            {
                TransformGroup group = new TransformGroup();
                group.Children.Add(_scale);
                group.Children.Add(_translate);
                element.RenderTransform = group;
                // A device tile is drawn from the box's top-left corner, where its place starts.
                if (_mapDevice != null && element is FrameworkElement tile)
                {
                    tile.HorizontalAlignment = HorizontalAlignment.Left;
                    tile.VerticalAlignment = VerticalAlignment.Top;
                }
            }
        }

        /// <summary>
        /// Multiplies the zoom by factor so that the content point under mousePosition stays
        /// there; physicalPosition is mousePosition plus the translation.
        /// </summary>
        public void DoZoom(double factor, Point mousePosition, Point physicalPosition, Point mouseDownPosition)
        {
            if (factor <= 0 || Zoom * factor < 0.1)
                return;

            Zoom = Zoom * factor;
            TranslateX = physicalPosition.X * factor - mousePosition.X;
            TranslateY = physicalPosition.Y * factor - mousePosition.Y;
        }

        public void ZoomToOriginal()
        {
            Zoom = 1.0;
            TranslateX = 0;
            TranslateY = 0;
        }

        #region Device tile
        public void SetMapDeviceModel(MapDeviceModel mapDevice)
        {
            _mapDevice = mapDevice;
            DeviceUID = mapDevice.DeviceUID;
            // The tile's name and buttons bind to the device it stands for, not to the map.
            DataContext = mapDevice.OriginalDevice;
            // Only the tile takes the mouse: the box spans the whole picture and lies over the
            // other tiles.
            Background = null;
            Zoom = mapDevice.Zoom;
            TranslateX = -mapDevice.PositionX;
            TranslateY = -mapDevice.PositionY;
        }

        public MapDeviceModel GetMapDeviceModel()
        {
            return _mapDevice;
        }
        #endregion

        #region Mouse
        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            base.OnMouseWheel(e);
            if (!IsEnableWheelZoom)
                return;

            Point mouse = e.GetPosition(this);
            Point physical = new Point(mouse.X + TranslateX, mouse.Y + TranslateY);
            DoZoom(e.Delta > 0 ? 1.1 : 1 / 1.1, mouse, physical, physical);
            e.Handled = true;
        }

        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonDown(e);
            // A device tile is moved by dragging; the map itself pans with the right button.
            if (_mapDevice != null && !(e.OriginalSource is System.Windows.Controls.Primitives.ButtonBase))
                BeginDrag(e);
        }

        protected override void OnMouseRightButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseRightButtonDown(e);
            if (_mapDevice == null)
                BeginDrag(e);
        }

        private void BeginDrag(MouseButtonEventArgs e)
        {
            _dragStart = e.GetPosition(this);
            CaptureMouse();
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (_dragStart == null)
                return;

            Point now = e.GetPosition(this);
            double x = TranslateX - (now.X - _dragStart.Value.X);
            double y = TranslateY - (now.Y - _dragStart.Value.Y);
            _dragStart = now;

            if (IsEnableMoveBorder)
            {
                // The content stays inside the box, with room for a whole tile at the far edge.
                x = System.Math.Min(0, System.Math.Max(x, -(ActualWidth - MoveBorderExtendWidth)));
                y = System.Math.Min(0, System.Math.Max(y, -(ActualHeight - MoveBorderExtendHeight)));
            }

            TranslateX = x;
            TranslateY = y;

            if (_mapDevice != null)
            {
                _mapDevice.PositionX = -x;
                _mapDevice.PositionY = -y;
                _mapDevice.MapWidth = ActualWidth;
                _mapDevice.MapHeight = ActualHeight;
            }
        }

        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            base.OnMouseUp(e);
            if (_dragStart == null)
                return;

            _dragStart = null;
            ReleaseMouseCapture();
        }
        #endregion
    }
}
