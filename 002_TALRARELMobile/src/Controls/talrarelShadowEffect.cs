using Xamarin.Forms;

namespace TALRAREL.Mobile.Controls
{
    /// <summary>
    /// Drop shadow of a label, drawn by the platform effect "TALRAREL.talrarelShadowEffect".
    /// </summary>
    public class talrarelShadowEffect : RoutingEffect
    {
        public float Radius { get; set; }

        public Color Color { get; set; }

        public float DistanceX { get; set; }

        public float DistanceY { get; set; }

        public talrarelShadowEffect() : base("TALRAREL.talrarelShadowEffect")
        {
        }
    }
}
