// Stand-in for SharpVectors (not served here): a renderer is not rebuilt.
// Reads nothing: Read returns an empty drawing, so an SVG icon shows as an empty image.
using System;
using System.IO;
using System.Windows.Media;
using SharpVectors.Renderers.Wpf;

namespace SharpVectors.Converters
{
    public class FileSvgReader : IDisposable
    {
        public FileSvgReader(WpfDrawingSettings settings, bool isEmbedded)
        {
        }

        public DrawingGroup Read(Stream svgStream)
        {
            return new DrawingGroup();
        }

        public void Dispose()
        {
        }
    }
}
