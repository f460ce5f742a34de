/*
 * Turns image path strings into frozen DrawingImage objects read from SVG files. A .png path is
 * rewritten to its counterpart under images/svg/. The SVG, or a gzip-compressed .svgz, is read
 * with SharpVectors' FileSvgReader from an application resource or a site-of-origin stream.
 * Convert serves bindings and GetSVGImage serves code; both go through GetImage and then
 * GetDrawing. The result is null for null, empty or "N/A" input and whenever no drawing is
 * produced.
 */
using SharpVectors.Renderers.Wpf;
using SharpVectors.Converters;
using System;
using System.Windows.Data;
using System.Windows.Media;
using System.Globalization;
using System.Windows;
using System.Windows.Resources;
using System.IO;

namespace lanlaLia.UIClass
{
    [ValueConversion(typeof(string), typeof(ImageSource))]
    public class SVGConverter : IValueConverter
    {
        #region IValueConvert Members
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return null;
            }

            // Any non-string value makes this cast throw.
            string imagePath = (string)value;
            if (imagePath == "") return null;
            if (imagePath == "N/A") return null;

            // Both replacements hit every occurrence. For example, images/icon.png becomes
            // images/svg/icon.svg.
            imagePath = imagePath.Replace(".png", ".svg");
            imagePath = imagePath.Replace("images/", "images/svg/");

   
            return GetImage(new Uri(imagePath, UriKind.Relative));
        }

        /// <summary>
        /// Unlike Convert, this method has no guard for null, empty or "N/A" input before
        /// rewriting.
        /// </summary>
        public DrawingImage GetSVGImage(string image)
        {
            image = image.Replace(".png", ".svg");
            image = image.Replace("images/", "images/svg/");

            return GetImage(new Uri(image, UriKind.Relative));
        }

        public DrawingImage GetImage(Uri svgSource)
        {
            var drawingGroup = GetDrawing(svgSource);
            if (drawingGroup != null)
            {
                DrawingImage drawingImage = new DrawingImage(drawingGroup);
                // Freezing makes the image immutable, so WPF lets it be shared across threads.
                drawingImage.Freeze();
                return drawingImage;
            }
            return null;
        }



        private DrawingGroup GetDrawing(Uri svgSource)
        {
            var settings = new WpfDrawingSettings();

            settings.IncludeRuntime = false;
            // Text is converted to geometry, so rendering does not depend on installed fonts.
            settings.TextAsGeometry = true;
            settings.OptimizePath = true;


            StreamResourceInfo resource = null;
            // URIs mentioning siteoforigin are read as loose files next to the application. All
            // others are read as embedded resources.
            if (svgSource.ToString().IndexOf("siteoforigin", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                resource = Application.GetRemoteStream(svgSource);
            }
            else
            {
                resource = Application.GetResourceStream(svgSource);
            }
            Stream stream = resource != null ? resource.Stream : null;

            if (stream != null)
            {
                // Only a path ending in .svgz is decompressed. Convert passes such a path through
                // unchanged, so it can arrive from either entry point.
                string extension = Path.GetExtension(svgSource.ToString());
                bool isCompressed = !string.IsNullOrWhiteSpace(extension) &&
                           string.Equals(extension, ".svgz", StringComparison.OrdinalIgnoreCase);
                if (isCompressed)
                {
                    // The using blocks dispose the resource stream in both branches, including
                    // when no drawing is produced.
                    using (stream)
                    {
                        using (var gzipStream = new System.IO.Compression.GZipStream(
                                    stream, System.IO.Compression.CompressionMode.Decompress))
                        {
                            using (var reader = new FileSvgReader(settings, false))
                            {
                                var drawing = reader.Read(gzipStream);
                                if (drawing != null)
                                {
                                    return drawing;
                                }
                            }
                        }
                    }
                }
                else
                {
                    using (stream)
                    {
                        using (var reader = new FileSvgReader(settings, false))
                        {
                            var drawing = reader.Read(stream);
                            if (drawing != null)
                            {
                                return drawing;
                            }
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// One-way conversion only.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
        #endregion
    }
}
