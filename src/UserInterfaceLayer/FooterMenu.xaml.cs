/*
 * Code-behind for a footer view whose constructor only loads its XAML layout.
 */
using Xamarin.Forms;

namespace UserInterfaceLayer
{
	public partial class FooterMenu : ContentView
	{
		public FooterMenu()
		{
			InitializeComponent();
		}
	}
}
