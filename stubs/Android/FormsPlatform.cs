// Stand-in for Xamarin.Forms.Platform.Android (it cannot load without Android): Forms.Init with the platform
// services on the host's main loop, FormsAppCompatActivity, PageRenderer and ToAndroid().
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android;
using Android.Content;
using Android.OS;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
	[AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
	public sealed class ExportRendererAttribute : HandlerAttribute
	{
		public ExportRendererAttribute(Type handler, Type target) : base(handler, target) { }
	}

	public static class Forms
	{
		/// <summary>
		/// Both arguments are ignored here and no native views are created, unlike Xamarin.Forms on
		/// Android, which uses the activity for rendering.
		/// </summary>
		public static void Init(Context activity, Bundle bundle)
		{
			Device.PlatformServices = new PlatformServices();
			Device.Info = new HostDeviceInfo();
			Device.SetIdiom(TargetIdiom.Phone);
			Ticker.SetDefault(new HostTicker());
			DependencyService.Register<ISystemResourcesProvider, SystemResources>();
			Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute) });
		}

		class SystemResources : ISystemResourcesProvider
		{
			public IResourceDictionary GetSystemResources() => new ResourceDictionary();
		}

		class HostDeviceInfo : DeviceInfo
		{
			public override Size PixelScreenSize => new Size(Host.ScreenWidthPixels, Host.ScreenHeightPixels);
			public override Size ScaledScreenSize => new Size(Host.ScreenWidthPixels / Host.Density, Host.ScreenHeightPixels / Host.Density);
			public override double ScalingFactor => Host.Density;
		}

		class HostTicker : Ticker
		{
			Timer timer;
			protected override void EnableTimer() => timer = new Timer(_ => Host.Post(() => SendSignals()), null, 0, 16);
			protected override void DisableTimer() => timer?.Dispose();
		}

		/// <summary>The app's own storage in its personal folder (Forms caches images there).</summary>
		class IsolatedStorage : IIsolatedStorageFile
		{
			static string Full(string path) => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal, Environment.SpecialFolderOption.DoNotVerify), ".isolated", path);
			public Task CreateDirectoryAsync(string path) => Task.FromResult(Directory.CreateDirectory(Full(path)));
			public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));
			public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));
			public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTime(Full(path))));
			public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => OpenFileAsync(path, mode, access, FileShare.Read);
			public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) => Task.FromResult<Stream>(new FileStream(Full(path), mode, access, share));
		}

		class PlatformServices : IPlatformServices
		{
			static readonly HttpClient http = new HttpClient();
			public bool IsInvokeRequired => !Host.IsMainThread;
			public string RuntimePlatform => Device.Android;
			/// <summary>
			/// Always Light in this stub, whatever the system setting; Android reports the phone's
			/// current theme.
			/// </summary>
			public OSAppTheme RequestedTheme => OSAppTheme.Light;
			public void BeginInvokeOnMainThread(Action action) => Host.Post(action);
			public Ticker CreateTicker() => new HostTicker();
			public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
			public string GetMD5Hash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input))).ToLowerInvariant();
			public string GetHash(string input) => GetMD5Hash(input);
			public Color GetNamedColor(string name) => Color.Default;
			public IIsolatedStorageFile GetUserStoreForApplication() => new IsolatedStorage();
			/// <summary>
			/// Only logged here; Android opens the URI in another app, such as a browser.
			/// </summary>
			public void OpenUriAction(Uri uri) => Host.Log("browser opens: " + uri.OriginalString);
			public void QuitApplication() => Host.Quit();
			public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => http.GetStreamAsync(uri, cancellationToken);

			/// <summary>
			/// Fixed sizes that ignore useOldSizes, which selects a different size set in
			/// Xamarin.Forms on Android.
			/// </summary>
			public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
			{
				NamedSize.Micro => 10, NamedSize.Small or NamedSize.Caption => 12, NamedSize.Medium => 17,
				NamedSize.Large => 22, NamedSize.Title => 24, NamedSize.Header => 28, _ => 14
			};

			public void StartTimer(TimeSpan interval, Func<bool> callback)
			{
				Timer timer = null;
				timer = new Timer(_ => Host.Post(() => { if (!callback()) timer.Dispose(); }), null, interval, interval);
			}

			/// <summary>A plausible size: text at its font size, other views 40 units.</summary>
			public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
			{
				var text = (view as Label)?.Text ?? (view as Button)?.Text;
				var font = (view as Label)?.FontSize ?? (view as Button)?.FontSize ?? 14;
				if (text == null) return new SizeRequest(new Size(40, 40));
				var width = text.Length * font * 0.55;
				var lines = double.IsInfinity(widthConstraint) || widthConstraint <= 0 ? 1 : Math.Ceiling(width / widthConstraint);
				return new SizeRequest(new Size(Math.Min(width, widthConstraint), lines * font * 1.3));
			}
		}
	}
}

namespace Xamarin.Forms.Platform.Android
{
	public class FormsAppCompatActivity : global::Android.App.Activity
	{
		protected void LoadApplication(Application application) => Host.Show(application);

		/// <summary>The page handles back first; when it does not, the activity finishes.</summary>
		public override void OnBackPressed()
		{
			if (Xamarin.Forms.Application.Current?.MainPage?.SendBackButtonPressed() != true)
				base.OnBackPressed();
		}
	}

	public class PageRenderer : IRegisterable
	{
		public global::Android.Graphics.Drawables.Drawable Background
		{
			set => Host.Background = value?.ToString();
		}

		protected virtual void OnAttachedToWindow() { }
		internal void Attach() => OnAttachedToWindow();
	}

	public static class ColorExtensions
	{
		public static global::Android.Graphics.Color ToAndroid(this Color color) =>
			new global::Android.Graphics.Color((int)((uint)(color.A * 255) << 24 | (uint)(color.R * 255) << 16 | (uint)(color.G * 255) << 8 | (uint)(color.B * 255)));
	}
}
