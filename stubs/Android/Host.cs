// Stand-in for the phone (there is no Android here): the host that runs the app on one main-thread loop,
// starts its activities, keeps the phone's settings (screen, connection, location, media volume, data folder)
// and writes the host log (what the phone hands to the outside: URIs, analytics hits, media, activities).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;
using Application = Android.App.Application;

namespace Android
{
	public static class Host
	{
		public const int ScreenWidthPixels = 1080, ScreenHeightPixels = 1920, MaxMediaVolume = 15;
		public const float Density = 3f;
		public static string Connection = "WiFi";
		public static double[] Location;
		public static int MediaVolume = 10;
		public static event Action MediaVolumeChanged;
		public static string Background;
		public static readonly List<string> LogLines = new List<string>();
		public static event Action<string> Logged;

		static readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
		static readonly List<Activity> activities = new List<Activity>();
		internal static readonly List<Tuple<BroadcastReceiver, IntentFilter>> receivers = new List<Tuple<BroadcastReceiver, IntentFilter>>();
		static readonly HashSet<WebView> webViews = new HashSet<WebView>();
		static readonly HashSet<ScrollView> scrollViews = new HashSet<ScrollView>();
		static Thread mainThread;

		public static void Log(string line)
		{
			lock (LogLines) LogLines.Add(line);
			Logged?.Invoke(line);
		}

		public static bool IsMainThread => Thread.CurrentThread == mainThread;
		public static void Post(Action action)
		{
			try { queue.Add(action); }
			catch (InvalidOperationException) { } // the phone is off
		}

		public static T Invoke<T>(Func<T> func)
		{
			if (IsMainThread) return func();
			var done = new TaskCompletionSource<T>();
			Post(() => { try { done.SetResult(func()); } catch (Exception e) { done.SetException(e); } });
			return done.Task.Result;
		}

		public static void Invoke(Action action) => Invoke(() => { action(); return 0; });

		/// <summary>Runs the main loop on this thread until Quit; start runs first on it.</summary>
		public static void Run(Action start)
		{
			mainThread = Thread.CurrentThread;
			SynchronizationContext.SetSynchronizationContext(new MainContext());
			Post(start);
			foreach (var action in queue.GetConsumingEnumerable())
			{
				try { action(); }
				catch (Exception e) { Console.WriteLine("EXCEPTION " + e); }
			}
		}

		public static void Quit() => queue.CompleteAdding();

		class MainContext : SynchronizationContext
		{
			public override void Post(SendOrPostCallback d, object state) => Host.Post(() => d(state));
			public override void Send(SendOrPostCallback d, object state) => Invoke(() => d(state));
			public override SynchronizationContext CreateCopy() => this;
		}

		/// <summary>Like Android's launcher: creates the app's Application once and starts its MainLauncher activity.</summary>
		public static void Launch(Assembly app, Intent intent)
		{
			if (Application.Context == null)
			{
				var appType = app.GetTypes().First(t => t.IsSubclassOf(typeof(Application)));
				var application = (Application)Activator.CreateInstance(appType);
				Application.Context = application;
				application.OnCreate();
			}
			intent.ComponentType = app.GetTypes().First(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
			Start(null, intent);
		}

		internal static void Start(Activity from, Intent intent)
		{
			Post(() =>
			{
				// A running activity of the intent's class gets the intent through NewIntent
				// instead of a second instance being made; on Android a standard activity gets a
				// new instance unless a single-top launch mode or flag is set.
				var running = activities.FirstOrDefault(a => a.GetType() == intent.ComponentType);
				if (running != null)
				{
					running.Intent = intent;
					running.NewIntent(intent);
				}
				else
				{
					var activity = (Activity)Activator.CreateInstance(intent.ComponentType);
					activity.Intent = intent;
					activities.Add(activity);
					Log("activity started: " + intent.ComponentType.Name);
					// Always created without a saved-state bundle, and activities are never
					// recreated here; Android passes saved state when it recreates one.
					activity.Create(null);
					activity.Resume();
				}
				if (from != null && from.GetType().GetCustomAttribute<ActivityAttribute>()?.NoHistory == true)
					Finish(from);
			});
		}

		internal static void Finish(Activity activity)
		{
			if (!activities.Remove(activity)) return;
			Log("activity finished: " + activity.GetType().Name);
			activity.Destroy();
		}

		public static void BackPressed() => activities.LastOrDefault()?.OnBackPressed();

		public static void SetMediaVolume(int volume)
		{
			// Clamped to 0..15, so volume up at 15 returns early with no log or broadcast; the
			// broadcast carries no extras, whereas Android's names the stream type and the new
			// volume.
			volume = Math.Max(0, Math.Min(MaxMediaVolume, volume));
			if (volume == MediaVolume) return;
			MediaVolume = volume;
			Log("media volume: " + volume + "/" + MaxMediaVolume);
			MediaVolumeChanged?.Invoke();
			Application.Context?.SendBroadcast(new Intent("android.media.VOLUME_CHANGED_ACTION"));
		}

		/// <summary>What the platform does for a page it shows: its views get a native side and it is laid out at the screen's size.</summary>
		public static void Prepare(Page page)
		{
			Enable(page);
			page.DescendantAdded -= OnDescendantAdded;
			page.DescendantAdded += OnDescendantAdded;
			var size = Device.Info.ScaledScreenSize;
			page.Layout(new Rectangle(0, 0, size.Width, size.Height));
			page.ForceLayout();
		}

		static void OnDescendantAdded(object sender, ElementEventArgs e) => Enable(e.Element);

		static void Enable(Element element)
		{
			if (element is VisualElement visual) visual.IsPlatformEnabled = true;
			if (element is ScrollView scroll && scrollViews.Add(scroll))
				((IScrollViewController)scroll).ScrollToRequested += (s, e) =>
				{
					((IScrollViewController)scroll).SetScrolledPosition(e.ScrollX, e.ScrollY);
					((IScrollViewController)scroll).SendScrollFinished();
				};
			if (element is WebView web && webViews.Add(web))
			{
				web.PropertyChanged += (s, e) => { if (e.PropertyName == WebView.SourceProperty.PropertyName) Navigate(web); };
				if (web.Source != null) Navigate(web);
			}
			foreach (var child in ((IElementController)element).LogicalChildren.ToList())
				Enable(child);
		}

		/// <summary>As a browser view does once it has loaded its new source; nothing is fetched.</summary>
		static void Navigate(WebView web) => Post(() =>
		{
			var url = (web.Source as UrlWebViewSource)?.Url;
			var navigating = new WebNavigatingEventArgs(WebNavigationEvent.NewPage, web.Source, url);
			web.SendNavigating(navigating);
			if (navigating.Cancel) return;
			Log("web view loads: " + url);
			web.SendNavigated(new WebNavigatedEventArgs(WebNavigationEvent.NewPage, web.Source, url, WebNavigationResult.Success));
		});

		internal static void Show(Xamarin.Forms.Application app)
		{
			app.PropertyChanging += (s, e) => { if (e.PropertyName == "MainPage") app.MainPage?.SendDisappearing(); };
			app.PropertyChanged += (s, e) => { if (e.PropertyName == "MainPage") ShowPage(app.MainPage); };
			ShowPage(app.MainPage);
		}

		static void ShowPage(Page page)
		{
			if (page == null) return;
			Log("screen: " + page.GetType().Name);
			Prepare(page);
			Background = null;
			var rendererType = Registrar.Registered.GetHandlerTypeForObject(page);
			// Only a registered PageRenderer subclass is created, and only its OnAttachedToWindow
			// runs; other pages get no renderer or native views at all.
			if (rendererType != null && typeof(PageRenderer).IsAssignableFrom(rendererType))
			{
				var renderer = (PageRenderer)Activator.CreateInstance(rendererType);
				renderer.Attach();
			}
			page.SendAppearing();
		}
	}
}
