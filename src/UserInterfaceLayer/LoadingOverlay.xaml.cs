/*
 * A content view whose visual tree is defined entirely in compiled XAML.
 */
using  Xamarin.Forms ;
using  Xamarin.Forms.Xaml ;

namespace  UserInterfaceLayer
{
	[XamlCompilation (XamlCompilationOptions.Compile)]
	public partial class LoadingOverlay : ContentView
	{
		public LoadingOverlay ()
		{
			// Builds the XAML-declared controls; without this call the view stays empty.
			InitializeComponent ();
		}
	}
}
