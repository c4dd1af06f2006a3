/*
 * View subclass with an empty constructor and no members.
 */
using Xamarin.Forms;

namespace UserInterfaceLayer
{
    public class XVolumeView : View
    {


        public XVolumeView()
        {
        }
    }
}
