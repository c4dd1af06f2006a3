using System.Windows.Input;
using Xamarin.Forms;

namespace UserInterfaceLayer.Helpers
{
	/// <summary>
	/// Holds its content; pulling it down runs RefreshCommand while IsRefreshing shows the spinner.
	/// </summary>
	public class PullToRefreshLayout : ContentView
	{
		public bool IsPullToRefreshEnabled { get; set; }
		public bool IsRefreshing { get; set; }
		public ICommand RefreshCommand { get; set; }
		public Color RefreshColor { get; set; }
	}
}
