/*
 * Base view model: notifies bindings of changed properties and runs a hook whenever a given page
 * appears.
 */
using System;
using System.ComponentModel;
using Xamarin.Forms;

namespace BusinessLayer
{
	public class ViewmodelBase : INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;

		protected void OnPropertyChanged(string propertyName)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		public void Initialize(Page page)
		{
			// Each call adds another handler, so initializing twice with one page runs the hook
			// twice per appearance.
			page.Appearing += CurrentPageOnAppearing;
		}

		protected virtual void CurrentPageOnAppearing(object sender, EventArgs eventArgs)
		{
		}
	}
}
