using System;
using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace lanlaLia.UIClass
{
    /// <summary>
    /// Loads, scales and saves the map and calibration pictures.
    /// </summary>
    public static class ImageConverter
    {
        /// <summary>
        /// Decodes a base64 picture (as the camera returns it); null when the text is empty or no
        /// picture.
        /// </summary>
        public static ImageSource Base64ToImageSource(string base64)
        {
            if (string.IsNullOrEmpty(base64))
                return null;

            try
            {
                byte[] bytes = Convert.FromBase64String(base64);
                BitmapImage image = new BitmapImage();
                using (MemoryStream stream = new MemoryStream(bytes))
                {
                    image.BeginInit();
                    image.CacheOption = BitmapCacheOption.OnLoad;
                    image.StreamSource = stream;
                    image.EndInit();
                }
                image.Freeze();
                return image;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Loads a picture fully into memory, so the file is not kept open; null when it is
        /// missing.
        /// </summary>
        public static BitmapImage BitmapFromPath(string path)
        {
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
                return null;

            BitmapImage image = new BitmapImage();
            using (FileStream stream = File.OpenRead(path))
            {
                image.BeginInit();
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.StreamSource = stream;
                image.EndInit();
            }
            image.Freeze();
            return image;
        }

        /// <summary>
        /// Saves a picture as PNG at path.
        /// </summary>
        public static void BitmapImageToFile(BitmapSource image, string path)
        {
            if (image == null || string.IsNullOrEmpty(path))
                return;

            PngBitmapEncoder encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(image));
            using (FileStream stream = new FileStream(path, FileMode.Create))
            {
                encoder.Save(stream);
            }
        }

        /// <summary>
        /// Returns the picture scaled by scale (1 = original size).
        /// </summary>
        public static BitmapSource ResizeImage(BitmapSource image, double scale)
        {
            if (image == null)
                return null;

            TransformedBitmap scaled = new TransformedBitmap(image, new ScaleTransform(scale, scale));
            scaled.Freeze();
            return scaled;
        }
    }
}
