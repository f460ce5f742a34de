// Stand-in for SharpVectors (not served here): a renderer is not rebuilt.
// The settings lanlaLia's SVGConverter sets; the stand-in reader does not use them.
namespace SharpVectors.Renderers.Wpf
{
    public class WpfDrawingSettings
    {
        public bool IncludeRuntime { get; set; }
        public bool TextAsGeometry { get; set; }
        public bool OptimizePath { get; set; }
    }
}
