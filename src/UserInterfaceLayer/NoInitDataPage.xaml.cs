/*
 * Xamarin.Forms page whose constructor only builds the layout declared in its XAML.
 */
using Xamarin.Forms;

namespace UserInterfaceLayer
{
    public partial class NoInitDataPage : ContentPage
    {
        public NoInitDataPage()
        {
            InitializeComponent();
        }
    }
}
