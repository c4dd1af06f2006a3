// The start of the phone stand-in (there is no Android here): starts the station service replacement, points
// the phone's proxy at it, launches the app like Android's launcher, prints each screen change and the host log,
// and lets a user drive the app with commands on standard input (see README.md).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using Android;
using Android.Content;
using Rg.Plugins.Popup.Services;
using UserInterfaceLayer.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Device
{
	static class Program
	{
		class Entry
		{
			public string Text;
			public Action Tap;
			public Action<string> Set;
		}

		class PhoneProxy : IWebProxy
		{
			public Uri Station;
			public ICredentials Credentials { get; set; }
			/// <summary>Without a network every request goes nowhere and fails.</summary>
			public Uri GetProxy(Uri destination) => Host.Connection == "none" ? new Uri("http://127.0.0.1:9") : Station;
			public bool IsBypassed(Uri host) => false;
		}

		static List<Entry> lastScreen = new List<Entry>();
		static int logCursor, requestCursor;
		static readonly List<string> requests = new List<string>();

		static int Main(string[] args)
		{
			string data = "device-data", stationData = Path.Combine(AppContext.BaseDirectory, "station-data");
			var intent = new Intent("android.intent.action.MAIN");
			for (var i = 0; i + 1 < args.Length; i += 2)
			{
				var value = args[i + 1];
				switch (args[i])
				{
					case "--data": data = value; break;
					case "--station-data": stationData = value; break;
					case "--connection": Host.Connection = value; break;
					case "--locale": System.Globalization.CultureInfo.DefaultThreadCurrentCulture = System.Globalization.CultureInfo.DefaultThreadCurrentUICulture = new System.Globalization.CultureInfo(value); break;
					case "--location": Host.Location = value.Split(',').Select(v => double.Parse(v, System.Globalization.CultureInfo.InvariantCulture)).ToArray(); break;
					// Splits at the first '=', so "a=b=c" gives key a and value b=c; a value with
					// no '=' becomes both key and value.
					case "--extra": intent.PutExtra(value.Split('=')[0], value.Substring(value.IndexOf('=') + 1)); break;
					default: Console.Error.WriteLine("unknown option " + args[i]); return 2;
				}
			}
			Directory.CreateDirectory(data);
			// The app's personal folder (Environment.SpecialFolder.Personal) lies in the data folder: DIR/Documents.
			Environment.SetEnvironmentVariable("HOME", Path.GetFullPath(data));
			Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.Personal, Environment.SpecialFolderOption.DoNotVerify));
			Host.Logged += line => Console.WriteLine("log: " + line);
			AppDomain.CurrentDomain.UnhandledException += (s, e) => Console.WriteLine("EXCEPTION " + e.ExceptionObject);

			var port = StationService.StationServer.Start(stationData, request =>
			{
				lock (Host.LogLines) requests.Add("station: " + request);
				Console.WriteLine("station: " + request);
			});
			var proxy = new PhoneProxy { Station = new Uri("http://127.0.0.1:" + port) };
			HttpClient.DefaultProxy = proxy;
			WebRequest.DefaultWebProxy = proxy;

			new Thread(ReadCommands) { IsBackground = true }.Start();
			Host.Run(() => Host.Launch(typeof(DraveNo.Droid.MainActivity).Assembly, intent));
			Console.Out.Flush();
			Environment.Exit(0);
			return 0;
		}

		static void ReadCommands()
		{
			string line;
			while ((line = Console.ReadLine()) != null)
			{
				var parts = line.Trim().Split(' ', 2);
				var arg = parts.Length > 1 ? parts[1] : "";
				try
				{
					switch (parts[0])
					{
						case "": break;
						case "screen": Print(); break;
						case "tap": Find(arg, e => e.Tap != null)?.Invoke(e => Host.Invoke(() => e.Tap())); break;
						case "set":
							var split = arg.LastIndexOf(' ');
							Find(arg.Substring(0, split), e => e.Set != null)?.Invoke(e => Host.Invoke(() => e.Set(arg.Substring(split + 1))));
							break;
						case "swipe": Host.Invoke(() => Swipe(arg)); break;
						case "back": Host.Invoke(() => Host.BackPressed()); break;
						case "key": Host.Invoke(() => Host.SetMediaVolume(Host.MediaVolume + (arg == "volume_up" ? 1 : -1))); break;
						case "home": Host.Invoke(() => { Host.Log("app goes to the background"); Xamarin.Forms.Application.Current.SendSleep(); }); break;
						case "open": Host.Invoke(() => { Host.Log("app comes back"); Xamarin.Forms.Application.Current.SendResume(); }); break;
						case "push": Host.Launch(typeof(DraveNo.Droid.MainActivity).Assembly, new Intent("android.intent.action.VIEW").PutExtra("url", arg)); break;
						case "connection": Host.Connection = arg; Host.Log("connection: " + arg); break;
						case "until": Until(arg); break;
						case "wait": Thread.Sleep(TimeSpan.FromSeconds(double.Parse(arg, System.Globalization.CultureInfo.InvariantCulture))); break;
						case "quit": Host.Quit(); return;
						default: Console.WriteLine("unknown command: " + line); break;
					}
				}
				catch (Exception e)
				{
					Console.WriteLine("command failed: " + line + ": " + e.Message);
				}
			}
			Host.Quit();
		}

		/// <summary>An entry by its number on the last screen, else the first on the screen now whose text contains the words.</summary>
		static Action<Action<Entry>> Find(string what, Func<Entry, bool> can)
		{
			// Numbers index the last printed list, which may no longer match the page; text is
			// matched against a fresh snapshot taken on the main loop.
			var entry = int.TryParse(what, out var n) && n >= 1 && n <= lastScreen.Count ? lastScreen[n - 1]
				: Host.Invoke(Snapshot).FirstOrDefault(e => can(e) && e.Text.Contains(what));
			if (entry == null || !can(entry))
			{
				Console.WriteLine("nothing to do that with: " + what);
				return null;
			}
			Console.WriteLine("> " + entry.Text);
			return act => act(entry);
		}

		static void Print()
		{
			lastScreen = Host.Invoke(Snapshot);
			var lines = lastScreen.Select((e, i) => $"[{i + 1}]{(e.Tap != null ? "*" : e.Set != null ? "~" : " ")} {e.Text}");
			Console.WriteLine("--- screen\n" + string.Join("\n", lines) + "\n---");
		}

		static void Until(string text)
		{
			var deadline = DateTime.Now.AddSeconds(30);
			while (DateTime.Now < deadline)
			{
				int inLog, inRequests;
				lock (Host.LogLines)
				{
					inLog = Host.LogLines.FindIndex(logCursor, l => l.Contains(text));
					inRequests = requests.FindIndex(requestCursor, l => l.Contains(text));
				}
				var onScreen = inLog < 0 && inRequests < 0 && Host.Invoke(Snapshot).Any(e => e.Text.Contains(text));
				if (inLog >= 0 || inRequests >= 0 || onScreen)
				{
					// The line that shows TEXT is taken, so the next until looks at the lines after it.
					lock (Host.LogLines)
						(logCursor, requestCursor) = inLog >= 0 ? (inLog + 1, requestCursor)
							: inRequests >= 0 ? (logCursor, inRequests + 1) : (Host.LogLines.Count, requests.Count);
					Console.WriteLine("until: " + text);
					return;
				}
				Thread.Sleep(200);
			}
			Console.WriteLine("until timed out: " + text);
		}

		static Page Shown => (Page)PopupNavigation.PopupStack.LastOrDefault() ?? Xamarin.Forms.Application.Current?.MainPage;

		static List<Entry> Snapshot()
		{
			var entries = new List<Entry>();
			var page = Shown;
			if (page == null) return entries;
			Host.Prepare(page);
			entries.Add(new Entry { Text = "page " + page.GetType().Name + (page.BackgroundColor.IsDefault ? "" : " color " + page.BackgroundColor.ToHex())
				+ (PopupNavigation.PopupStack.Count == 0 && Host.Background != null ? " background " + Host.Background : "") });
			Walk(page, 0, entries);
			return entries;
		}

		static void Walk(Element element, double x, List<Entry> entries)
		{
			if (element is VisualElement visual)
			{
				if (!visual.IsVisible) return;
				x += visual.X + visual.TranslationX;
				// Only horizontal position is tracked: x sums each ancestor's X and TranslationX
				// minus scroll offsets, so a view at x 400 on the 360-unit-wide screen is skipped,
				// while views below the bottom edge are still listed.
				if (x >= Xamarin.Forms.Device.Info.ScaledScreenSize.Width || visual.Width > 0 && x + visual.Width <= 0) return;
				x -= (visual as ScrollView)?.ScrollX ?? 0;
			}
			var entry = Describe(element);
			if (entry.Text != null || entry.Tap != null)
			{
				entry.Text ??= "tap area: " + string.Join(", ", Inside(element));
				entries.Add(entry);
			}
			if (element is ListView list)
			{
				if (list.Header is View header) Walk(header, x, entries);
				var items = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
				for (var i = 0; i < items.Count; i++)
				{
					var row = i;
					var cell = items[i];
					var rowEntries = new List<Entry>();
					if (cell is ViewCell viewCell) Walk(viewCell.View, x, rowEntries);
					entries.Add(new Entry { Text = "row: " + string.Join(" | ", rowEntries.Where(e => e.Text.StartsWith("text: ")).Select(e => e.Text.Substring(6))), Tap = () => list.NotifyRowTapped(row, cell) });
					entries.AddRange(rowEntries);
				}
				return;
			}
			foreach (var child in ((IElementController)element).LogicalChildren.ToList())
				Walk(child, x, entries);
		}

		static IEnumerable<string> Inside(Element element) =>
			((IElementController)element).LogicalChildren.Where(c => !(c is VisualElement v) || v.IsVisible)
				.SelectMany(c => Describe(c).Text is string t ? new[] { t } : Inside(c));

		static Entry Describe(Element element)
		{
			var entry = new Entry();
			switch (element)
			{
				case Label label: entry.Text = string.IsNullOrEmpty(label.Text) ? null : "text: " + label.Text; break;
				case Button button: entry.Text = "button: " + button.Text; entry.Tap = ((IButtonController)button).SendClicked; break;
				case Image image: entry.Text = image.Source == null ? null : "image: " + Source(image.Source); break;
				case Switch toggle: entry.Text = "switch: " + (toggle.IsToggled ? "on" : "off"); entry.Tap = () => toggle.IsToggled = !toggle.IsToggled; break;
				case Slider slider: entry.Text = "slider: " + slider.Value.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture); entry.Set = v => slider.Value = double.Parse(v, System.Globalization.CultureInfo.InvariantCulture); break;
				case DatePicker date: entry.Text = "date: " + date.Date.ToString("yyyy-MM-dd"); entry.Set = v => date.Date = DateTime.Parse(v); break;
				case TimePicker time: entry.Text = "time: " + time.Time.ToString(@"hh\:mm"); entry.Set = v => time.Time = TimeSpan.Parse(v); break;
				case Plugin.MediaManager.Forms.VideoView: entry.Text = "video view"; break;
				case WebView web: entry.Text = "web: " + (web.Source as UrlWebViewSource)?.Url; break;
			}
			if (element is View view && view.GestureRecognizers.OfType<TapGestureRecognizer>().ToList() is var taps && taps.Count > 0)
				entry.Tap = () => taps.ForEach(t => t.SendTapped(view));
			return entry;
		}

		/// <summary>A resource image by the name it was asked for, others by their file or URI.</summary>
		static string Source(ImageSource source) => source switch
		{
			FileImageSource file => file.File,
			UriImageSource uri => uri.Uri?.ToString(),
			StreamImageSource stream => Captured(stream.Stream) ?? "stream",
			_ => source.ToString()
		};

		/// <summary>The resource name that an ImageSource.FromResource loader captured.</summary>
		static string Captured(Delegate loader) => loader?.Target?.GetType().GetFields().Select(f => f.GetValue(loader.Target))
			.Select(v => v as string ?? Captured(v as Delegate)).FirstOrDefault(v => v != null);

		static void Swipe(string direction)
		{
			if (direction == "down")
			{
				var refresh = Find<PullToRefreshLayout>(Shown);
				if (refresh == null) return;
				// Sets IsRefreshing and runs the command directly; no pull is tracked as a finger
				// would make on a phone.
				refresh.IsRefreshing = true;
				refresh.RefreshCommand?.Execute(null);
				return;
			}
			var target = Find<View>(Shown, v => v.GestureRecognizers.OfType<PanGestureRecognizer>().Any());
			if (target == null) return;
			IPanGestureController pan = target.GestureRecognizers.OfType<PanGestureRecognizer>().First();
			pan.SendPanStarted(target, 1);
			// One 100-unit step, negative for left, with gesture id 1; a real pan sends many small
			// updates.
			pan.SendPan(target, direction == "left" ? -100 : 100, 0, 1);
			pan.SendPanCompleted(target, 1);
		}

		static T Find<T>(Element root, Func<T, bool> match = null) where T : Element
		{
			var queue = new Queue<Element>(new[] { root });
			while (queue.Count > 0)
			{
				var element = queue.Dequeue();
				if (element is VisualElement v && !v.IsVisible) continue;
				if (element is T found && (match == null || match(found))) return found;
				foreach (var child in ((IElementController)element).LogicalChildren) queue.Enqueue(child);
			}
			return null;
		}
	}
}
