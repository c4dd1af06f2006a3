
/*
 * Slider subclass that adds nothing to the base Slider.
 */
using Xamarin.Forms;

namespace UserInterfaceLayer
{
    public class XSlider : Slider
    {

        public XSlider()
        {

        }
    }
}
