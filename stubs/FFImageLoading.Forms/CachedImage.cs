// Stand-in for the FFImageLoading.Forms package (no registry serves it): the cached image view with the
// properties the app sets. Loading pixels is the renderer's part and is not done here.
using System;
using Xamarin.Forms;

namespace FFImageLoading.Forms
{
	public class CachedImage : Image
	{
		public static readonly BindableProperty LoadingPlaceholderProperty = BindableProperty.Create(nameof(LoadingPlaceholder), typeof(ImageSource), typeof(CachedImage));
		public static readonly BindableProperty ErrorPlaceholderProperty = BindableProperty.Create(nameof(ErrorPlaceholder), typeof(ImageSource), typeof(CachedImage));

		[TypeConverter(typeof(ImageSourceConverter))]
		public ImageSource LoadingPlaceholder
		{
			get => (ImageSource)GetValue(LoadingPlaceholderProperty);
			set => SetValue(LoadingPlaceholderProperty, value);
		}

		[TypeConverter(typeof(ImageSourceConverter))]
		public ImageSource ErrorPlaceholder
		{
			get => (ImageSource)GetValue(ErrorPlaceholderProperty);
			set => SetValue(ErrorPlaceholderProperty, value);
		}

		public int RetryCount { get; set; }
		public bool DownsampleToViewSize { get; set; }
		public bool DownsampleUseDipUnits { get; set; }
		public double DownsampleWidth { get; set; }
		public double DownsampleHeight { get; set; }

		public event EventHandler<CachedImageEvents.ErrorEventArgs> Error;
	}

	public static class CachedImageEvents
	{
		public class ErrorEventArgs : EventArgs
		{
			public ErrorEventArgs(Exception exception) { Exception = exception; }
			public Exception Exception { get; }
		}
	}
}
