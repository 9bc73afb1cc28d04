// Stand-in for the ImageCircle.Forms.Plugin package, which no registry here serves: an Image that
// a platform renderer would clip to a circle with this border.
using Xamarin.Forms;

namespace ImageCircle.Forms.Plugin.Abstractions
{
    public class CircleImage : Image
    {
        public Color BorderColor { get; set; }
        public float BorderThickness { get; set; }
    }
}
