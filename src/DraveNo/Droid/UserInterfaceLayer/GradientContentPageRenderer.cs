/*
 * Android renderer for GradientContentPage. When the page is attached to a window, it paints the
 * background with a top-to-bottom gradient built from the hex colors of the app's current
 * MainPage.
 */
using Android.Content;
using Android.Graphics.Drawables;
using System.Linq;
using UserInterfaceLayer;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(GradientContentPage), typeof(DraveNo.Droid.UserInterfaceLayer.GradientContentPageRenderer))]

namespace DraveNo.Droid.UserInterfaceLayer
{
    public class GradientContentPageRenderer : PageRenderer
    {
        protected override void OnAttachedToWindow()
        {
            base.OnAttachedToWindow();
            
            // The cast requires Application.Current.MainPage to be a MainPage when this page is
            // attached.
            var source = (MainPage)Xamarin.Forms.Application.Current.MainPage;
            Background = new GradientDrawable(GradientDrawable.Orientation.TopBottom, GetColorArray(source.HexColors));
        }

        /// <summary>
        /// A gradient needs at least two colors. Null or empty input gives two blacks, and one
        /// color is duplicated, so ["#FF0000"] becomes a solid red. Longer arrays map one to one.
        /// </summary>
        int[] GetColorArray(string[] colors)
        {
            if (colors == null || colors.Length == 0)
            {
                return new int[] {
                Color.Black.ToAndroid().ToArgb(),
                Color.Black.ToAndroid().ToArgb() };
            }
            else if (colors.Length == 1)
            {
                var color = Color.FromHex(colors[0]).ToAndroid().ToArgb();
                return new int[] {
                color,
                color };
            }
            else
            {
                return colors
                    .Select(hex => Color.FromHex(hex).ToAndroid().ToArgb())
                    .ToArray();
            }
        }
    }
    
    
}
