/*
 * Hosts a Label inside a Grid, copies the font, colour and text properties set on the grid onto
 * that label, and can slide text that is wider than the control back and forth like a marquee.
 * Size changes and changes to Text or TextAnimationEnabled rebuild the children through Init,
 * while font and colour changes are copied straight to the label. When animation is on and the
 * measured text overflows, a repeating two-second timer calls RunAnimation, which slides the label
 * left by the overflow, pauses, and snaps it back. The timer is stopped while the page holding the
 * control disappears and restarted when it appears again.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;

using Xamarin.Forms;

namespace UserInterfaceLayer
{
    public class XLabel : Grid
    {
        /// <summary>
        /// Each property below is pushed onto the inner label by OnPropertyChanged or Init, and
        /// every public wrapper swallows any exception from SetValue, so a failed assignment keeps
        /// the old value without raising an error.
        /// </summary>
        public static readonly BindableProperty FontAttributesProperty = BindableProperty.Create("FontAttributes", typeof(FontAttributes), typeof(XLabel), FontAttributes.None, BindingMode.TwoWay);
        public static readonly BindableProperty FontFamilyProperty = BindableProperty.Create("FontFamily", typeof(string), typeof(XLabel), null, BindingMode.TwoWay);
        public static readonly BindableProperty FontSizeProperty = BindableProperty.Create("FontSize", typeof(double), typeof(XLabel), 0.0, BindingMode.TwoWay);
        public static readonly BindableProperty TextColorProperty = BindableProperty.Create("TextColor", typeof(Color), typeof(XLabel), new Color(), BindingMode.TwoWay);
        public static readonly BindableProperty TextProperty = BindableProperty.Create("Text", typeof(string), typeof(XLabel), null, BindingMode.TwoWay);
        public static readonly BindableProperty DynamicFontSizeProperty = BindableProperty.Create("DynamicFontSize", typeof(bool), typeof(XLabel), false, BindingMode.TwoWay);
        public static readonly BindableProperty TextAnimationEnabledProperty = BindableProperty.Create("TextAnimationEnabled", typeof(bool), typeof(XLabel), false, BindingMode.TwoWay);
        /// <summary>
        /// Fires every 2000 ms once started, and each tick runs one animation pass; Elapsed is
        /// raised on a thread-pool thread rather than the UI thread.
        /// </summary>
        private System.Timers.Timer timer;

        /// <summary>
        /// Set for the length of one pass (500 ms wait, the slide, 1000 ms wait) so ticks that
        /// arrive during it do nothing instead of starting an overlapping slide.
        /// </summary>
        private bool isBusy;

        /// <summary>
        /// Captured in Init; RunAnimation slides by their difference, e.g. a 300-wide label in a
        /// 200-wide box moves 100 left.
        /// </summary>
        private double renderBoxWidth;
        private double contentWidth;
        /// <summary>
        /// True only when Init found overflowing text and started the timer; RunAnimation and the
        /// page Appearing handler check it before sliding or restarting.
        /// </summary>
        private bool textAnimationRequested;

        private Label content;
        /// <summary>
        /// Nearest ancestor Page, found once by WatchPage; a non-null value means its events are
        /// already hooked.
        /// </summary>
        private Page page;

        public XLabel()
        {
            content = new Label();
            SizeChanged += OnSizeChanged;
            PropertyChanged += OnPropertyChanged;
            timer = new System.Timers.Timer(2000) { AutoReset = true };
            timer.Elapsed += TimerOnElapsed;
        }

        void TimerOnElapsed(object sender, System.Timers.ElapsedEventArgs elapsedEventArgs)
        {
            RunAnimation();
        }

        /// <summary>
        /// Clears the request flag, so a tick that still arrives takes the reset branch in
        /// RunAnimation instead of sliding.
        /// </summary>
        ~XLabel()
        {
            this.textAnimationRequested = false;
        }

        public FontAttributes FontAttributes
        {
            get { return (FontAttributes)GetValue(FontAttributesProperty); }
            set { try { SetValue(FontAttributesProperty, value); } catch (Exception) { } }
        }
        public string FontFamily
        {
            get { return (string)GetValue(FontFamilyProperty); }
            set { try { SetValue(FontFamilyProperty, value); } catch (Exception) { } }
        }
        public double FontSize
        {
            get { return (double)GetValue(FontSizeProperty); }
            set { try { SetValue(FontSizeProperty, value); } catch (Exception) { } }
        }
        public Color TextColor
        {
            get { return (Color)GetValue(TextColorProperty); }
            set { try { SetValue(TextColorProperty, value); } catch (Exception) { } }
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { try { SetValue(TextProperty, value); } catch (Exception) { } }
        }
        public bool DynamicFontSize
        {
            get { return (bool)GetValue(DynamicFontSizeProperty); }
            set { try { SetValue(DynamicFontSizeProperty, value); } catch (Exception) { } }
        }

        public bool TextAnimationEnabled
        {
            get { return (bool)GetValue(TextAnimationEnabledProperty); }
            set { try { SetValue(TextAnimationEnabledProperty, value); } catch (Exception) { } }
        }

        /// <summary>
        /// The widths used to decide on animation depend on size, so any resize rebuilds the
        /// layout.
        /// </summary>
        private void OnSizeChanged(object sender, EventArgs e)
        {
            Init();
        }

        private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                if (e.PropertyName == "Text")
                    Init();

                if (e.PropertyName == "FontFamily")
                    content.FontFamily = FontFamily;

                if (e.PropertyName == "FontSize")
                    SetFontSize();

                if (e.PropertyName == "TextColor")
                    content.TextColor = TextColor;

                if (e.PropertyName == "FontAttributes")
                    content.FontAttributes = FontAttributes;

                if (e.PropertyName == "TextAnimationEnabled")
                    Init();

                if (e.PropertyName == "DynamicFontSize")
                    SetFontSize();

                // Height drives the font size when DynamicFontSize is on, so a height change
                // rescales the text.
                if (e.PropertyName == "Height")
                    SetFontSize();
            }
            catch (Exception) { }
        }

        private void Init()
        {
            // Stops any running cycle first; it restarts below only if the new text still
            // overflows.
            timer.Stop();
            textAnimationRequested = false;
            content.Text = Text;
            content.FontFamily = FontFamily;
            content.TextColor = TextColor;
            content.FontAttributes = FontAttributes;
            SetFontSize();
            if (TextAnimationEnabled)
            {
                content.IsVisible = false;

                // In animated mode the label sits in a horizontal ScrollView, with an empty grid
                // added after it that has a transparent background and shares the same cell, so it
                // is drawn over the scroll view.
                Children.Clear();
                var scroller = new ScrollView();
                scroller.Orientation = ScrollOrientation.Horizontal;
                scroller.Content = content;
                Children.Add(scroller);

                // Read right after the label is reparented, so either width can still be 0 before
                // layout; the label then stays hidden until a later size change calls Init again.
                renderBoxWidth = Width;
                contentWidth = content.Width;

                var grid = new Grid();
                grid.BackgroundColor = Color.FromHex("00FFFFFF");
                grid.HorizontalOptions = LayoutOptions.FillAndExpand;
                grid.VerticalOptions = LayoutOptions.FillAndExpand;
                Children.Add(grid);

                if (renderBoxWidth > 0 && contentWidth > 0)
                {
                    content.IsVisible = true;
                    // Only overflowing text animates: in a 200-wide box a 150-wide label stays
                    // still, while a 300-wide label starts the timer.
                    if (contentWidth > renderBoxWidth)
                    {
                        textAnimationRequested = true;
                        timer.Start();
                        WatchPage();
                    }
                }
            }
            else
            {
                Children.Clear();
                Children.Add(content);
            }
        }

        /// <summary>
        /// The animation stops while the label's page is not shown and starts again when it appears.
        /// </summary>
        private void WatchPage()
        {
            // Runs its body at most once per instance, so the page handlers are never added twice.
            if (page != null)
                return;
            Element element = this;
            while (element != null && !(element is Page))
                element = element.Parent;
            page = element as Page;
            // If no Page is above the control yet, nothing is hooked, and the next Init that finds
            // overflow tries again.
            if (page == null)
                return;
            page.Disappearing += (sender, e) => timer.Stop();
            page.Appearing += (sender, e) => { if (textAnimationRequested) timer.Start(); };
        }

        private void SetFontSize()
        {
            // Example: with DynamicFontSize, a 40-high control gets font size 30; before layout,
            // when Height is not positive, the fixed FontSize is used.
            if (DynamicFontSize && Height > 0)
                content.FontSize = Height * 0.75;
            else
                content.FontSize = FontSize;
        }

        private async void RunAnimation()
        {
            double widthDiff = contentWidth - renderBoxWidth;
            // Duration grows with text length at 30 ms per unit of width, e.g. a 300-wide label
            // slides over 9000 ms.
            uint duration = (uint)(contentWidth * 30);
            try
            {
                // Differences under 0.1 are treated as no overflow, so rounding noise does not
                // start a slide.
                if (textAnimationRequested && TextAnimationEnabled && Math.Abs(widthDiff) >= 0.1 && !isBusy)
                {
                    isBusy = true;
                    await Task.Delay(500);
                    // TranslateTo sets the translation, so with the label laid out at X 0 this
                    // moves it left by exactly the overflow.
                    await content.TranslateTo(content.X - widthDiff, content.Y, duration);
                    await Task.Delay(1000);
                    // A zero-length move puts the label back at its start at once, ready for the
                    // next tick.
                    await content.TranslateTo(content.X, content.Y, 0);
                    isBusy = false;
                }
                // With no overflow or no active request, the translation is reset, unless a slide
                // is still running.
                if (widthDiff == 0 || !textAnimationRequested)
                {
                    if (!isBusy)
                    {
                        isBusy = true;
                        await content.TranslateTo(content.X, content.Y, 0);
                        isBusy = false;
                    }
                }
            }
            catch (Exception) { isBusy = false; }
        }
    }
}
