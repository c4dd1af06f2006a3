using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Widget;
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
