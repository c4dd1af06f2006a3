// Stand-in for the Rg.Plugins.Popup package (no registry serves it): popup pages shown over the current page,
// a stack of them on the host's main thread, and back going to the top popup first.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android;
using Rg.Plugins.Popup.Animations;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace Rg.Plugins.Popup
{
	public static class Popup
	{
		/// <summary>Back goes to the top popup, which closes unless it handles back itself; with none, the action (the activity's own back) runs.</summary>
		public static bool SendBackPressed(Action backPressedHandler = null)
		{
			var top = Services.PopupNavigation.PopupStack.LastOrDefault();
			if (top != null)
			{
				if (!top.SendBackButtonPressed())
					Services.PopupNavigation.PopAsync();
				return true;
			}
			backPressedHandler?.Invoke();
			return false;
		}
	}
}

namespace Rg.Plugins.Popup.Pages
{
	public class PopupPage : ContentPage
	{
		public ScaleAnimation Animation { get; set; }
	}
}

namespace Rg.Plugins.Popup.Animations
{
	public enum MoveAnimationOptions { Center }

	public class ScaleAnimation
	{
		public MoveAnimationOptions PositionIn { get; set; }
		public MoveAnimationOptions PositionOut { get; set; }
		public double ScaleIn { get; set; }
		public double ScaleOut { get; set; }
		public uint DurationIn { get; set; }
		public uint DurationOut { get; set; }
		public Easing EasingIn { get; set; }
		public Easing EasingOut { get; set; }
		public bool HasBackgroundAnimation { get; set; }
	}
}

namespace Rg.Plugins.Popup.Services
{
	public static class PopupNavigation
	{
		static readonly List<PopupPage> stack = new List<PopupPage>();
		public static IReadOnlyList<PopupPage> PopupStack => stack.ToList();

		public static Task PushAsync(PopupPage page, bool animate = true) => Device.InvokeOnMainThreadAsync(() =>
		{
			stack.Add(page);
			Host.Log("popup: " + page.GetType().Name);
			Host.Prepare(page);
			page.SendAppearing();
		});

		public static Task PopAsync(bool animate = true) => Device.InvokeOnMainThreadAsync(() =>
		{
			if (stack.Count == 0) throw new InvalidOperationException("No Page in PopupStack");
			Remove(stack.Last());
		});

		public static Task PopAllAsync(bool animate = true) => Device.InvokeOnMainThreadAsync(() =>
		{
			if (stack.Count == 0) throw new InvalidOperationException("No Page in PopupStack");
			while (stack.Count > 0) Remove(stack.Last());
		});

		static void Remove(PopupPage page)
		{
			stack.Remove(page);
			Host.Log("popup closed: " + page.GetType().Name);
			page.SendDisappearing();
		}
	}
}
