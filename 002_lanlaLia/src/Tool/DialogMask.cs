using System;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Effects;

namespace lanlaLia.Tool
{
    /// <summary>
    /// Dims an owner window with a translucent borderless window while a modal dialog is open over
    /// it.
    /// </summary>
    public static class DialogMask
    {
        #region Fields

        /// <summary>
        /// The alpha is 0x66 out of 0xFF, about 40% black.
        /// </summary>
        static readonly Color MaskColor = Color.FromArgb(0x66, 0x00, 0x00, 0x00);

        #endregion Fields

        #region Methods

        /// <summary>
        /// Opens a window and returns only when the newly opened window is closed.
        /// </summary>
        /// <param name="dialog">The window to open.</param>
        /// <returns>
        /// A System.Nullable{T} value of type System.Boolean that signifies how a window
        /// was closed by the user.
        /// </returns>
        public static bool? ShowDialogWithMask(this Window dialog)
        {
            var owner = dialog.Owner;
            if (owner == null)
            {
                return dialog.ShowDialog();
            }

            // The mask becomes the dialog's owner, so the dialog stays above the mask. If the mask
            // fails, the dialog still opens over the real owner.
            var mask = TryShowMask(dialog, owner);
            try
            {
                return dialog.ShowDialog();
            }
            finally
            {
                // Restores the real owner before closing the mask, so closing the mask does not
                // take the dialog's owner with it.
                dialog.Owner = owner;
                mask?.Close();
            }
        }

        // Set show Mask and as window's owner
        public static void Show(Window owner)
        {
            try
            {
                var mask = CreateMask(owner);
                mask.Show();
            }
            catch (Exception ex)
            {
                WriteLog(System.Reflection.MethodBase.GetCurrentMethod().Name, owner.GetType().Name + ":" + ex.Message);
            }
        }

        static Window TryShowMask(Window dialog, Window owner)
        {
            try
            {
                var mask = CreateMask(owner);

                mask.Show();

                dialog.Owner = mask;
                return mask;
            }
            catch (Exception ex)
            {
                WriteLog(System.Reflection.MethodBase.GetCurrentMethod().Name, dialog.GetType().Name + ":" + ex.Message);
                return null;
            }
        }

        static Window CreateMask(Window owner)
        {
            var mask = new Window
            {
                // use WindowStyle and AllowTransparency to effectively obscure the owner and anything else around it
                AllowsTransparency = true,
                Background = new SolidColorBrush(MaskColor),
                Owner = owner,
                ResizeMode = ResizeMode.NoResize,
                ShowActivated = false,
                ShowInTaskbar = false,
                WindowStyle = WindowStyle.None,
            };

            UpdateBounds(mask, owner);

            // Keeps the mask over the owner while it moves, resizes or changes state. The handlers
            // are removed when the mask closes, so the owner holds no reference to a closed mask.
            EventHandler onOwnerMoved = (s, e) => UpdateBounds(mask, owner);
            SizeChangedEventHandler onOwnerResized = (s, e) => UpdateBounds(mask, owner);
           
            owner.LocationChanged += onOwnerMoved;
            owner.StateChanged += onOwnerMoved;
            owner.SizeChanged += onOwnerResized;

            mask.Closed += (s, e) =>
            {
                owner.LocationChanged -= onOwnerMoved;
                owner.StateChanged -= onOwnerMoved;
                owner.SizeChanged -= onOwnerResized;
            };

            return mask;
        }

        static void UpdateBounds(Window mask, Window owner)
        {
            var bounds = GetOwnerBounds(owner);
            mask.Left = bounds.Left;
            mask.Top = bounds.Top;
            mask.Width = bounds.Width;
            mask.Height = bounds.Height;
        }

        static Rect GetOwnerBounds(Window owner)
        {
            // Left and Top of a maximized window still hold its restored position, so its
            // monitor's working area is used in its place.
            if (owner.WindowState != WindowState.Maximized)
            {
                return new Rect(owner.Left, owner.Top, owner.ActualWidth, owner.ActualHeight);
            }

            var screenRectangle = System.Windows.Forms.Screen.FromHandle(new WindowInteropHelper(owner).Handle).WorkingArea;

            var transformToDevice = PresentationSource.FromVisual(owner)?.CompositionTarget?.TransformFromDevice ?? Matrix.Identity;
            System.Windows.Point topLeft = transformToDevice.Transform(new Point(screenRectangle.Left, screenRectangle.Top));
            // Width and Height are passed as a point and the results used as a size, so they are
            // only scaled from device pixels to WPF units.
            System.Windows.Point bottomRight = transformToDevice.Transform(new Point(screenRectangle.Width, screenRectangle.Height));

            return new Rect(topLeft.X, topLeft.Y, bottomRight.X, bottomRight.Y);
        }

        static void WriteLog(string method, string log)
        {
            SingletonCmd.Instance.BroadcastMsg("<MONITOR> <DialogMask> [" + method + "]:" + log);
        }

        #endregion Methods
    }
}
