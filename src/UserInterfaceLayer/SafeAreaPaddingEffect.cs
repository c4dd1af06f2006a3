/*
 * Declares two routing effects; attaching one makes the platform look up the effect registered
 * under its id.
 */
using Xamarin.Forms;

namespace UserInterfaceLayer
{
    public class SafeAreaPaddingEffect : RoutingEffect
    {
        public SafeAreaPaddingEffect() : base("FENRATRAEffects.SafeAreaPaddingEffect")
        {
        }
    }

    public class SafeAreaPaddingBottomEffect : RoutingEffect
    { 
        public SafeAreaPaddingBottomEffect() : base("FENRATRAEffects.SafeAreaPaddingBottomEffect") { }
    }
}
