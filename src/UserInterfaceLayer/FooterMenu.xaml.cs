using Xamarin.Forms;
using ApplicationLayer.Resources.Factories;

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
