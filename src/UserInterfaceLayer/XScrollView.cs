/*
 * Shows the items of ItemsSource, built from ItemTemplate, repeated five times in one StackLayout,
 * so that horizontal scrolling can wrap around like an endless carousel. Size and content-size
 * changes record the viewport and the width of one copy, and once both are known the view enlarges
 * the current item and scrolls to it. When the user scrolls close to either end, OnScrolled jumps
 * by one copy's width to the same spot in a neighbouring copy. Tapping an item makes it current,
 * scrolls to it and raises ItemSelected. Item binding contexts are cast to Stream and matched by
 * their hash field.
 */
using DataLayer;
using System;
using System.Collections;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace UserInterfaceLayer
{
    public class XScrollView : ScrollView
    {

        /// <summary>
        /// Enumerated once per copy when items are loaded, so it must yield the same items each
        /// time.
        /// </summary>
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create("ItemsSource", typeof(IEnumerable), typeof(XScrollView), null, BindingMode.TwoWay);
        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { try { SetValue(ItemsSourceProperty, value); } catch (Exception) { } }
        }
        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create("ItemTemplate", typeof(DataTemplate), typeof(XScrollView), null, BindingMode.TwoWay);
        public DataTemplate ItemTemplate
        {
            get { return (DataTemplate)GetValue(ItemTemplateProperty); }
            set { try { SetValue(ItemTemplateProperty, value); } catch (Exception) { } }
        }

        /// <summary>
        /// Width given to each item view; the current item gets StreamItemWidthSelected instead.
        /// </summary>
        public static readonly BindableProperty StreamItemWidthProperty = BindableProperty.Create("StreamItemWidth", typeof(double), typeof(XScrollView), 0.0, BindingMode.TwoWay);

        public double StreamItemWidth { get { return (double)GetValue(StreamItemWidthProperty); } set { try { SetValue(StreamItemWidthProperty, value); } catch (Exception) { } } }

        /// <summary>
        /// Number of copies of the item list laid end to end; contentWidth and contentHeight below
        /// are the stack's size divided by this along the stacking direction.
        /// </summary>
        int contentLengthFactor = 5;
        private double renderBoxWidth;
        private double renderBoxHeight;

        /// <summary>
        /// Size of one copy of the list, used as the jump distance when wrapping around.
        /// </summary>
        private double contentWidth;
        private double contentHeight;

        /// <summary>
        /// Offset the view is meant to be at; OnScrolled compares the live ScrollX with it to tell
        /// the scroll direction, and Scroll and ScrollToCurrentItem move it.
        /// </summary>
        private double lastScrollX;
        private double lastScrollY;

        private StackLayout contentContainer;
        /// <summary>
        /// View of the current item in one particular copy, plus the item object it was located
        /// from.
        /// </summary>
        private View currentItemView;
        private object currentItemObject;

        private double StreamItemWidthSelected
        {
            get
            {
                // Example: a StreamItemWidth of 100 gives 110 for the current item.
                return StreamItemWidth * 1.1;
            }
        }

        public event EventHandler<SelectedItemChangedEventArgs> ItemSelected;

        public XScrollView()
        {
            contentContainer = new StackLayout();
            PropertyChanged += OnPropertyChanged;
            SizeChanged += OnSizeChanged;
            Scrolled += OnScrolled;
            contentContainer.SizeChanged += OnContentSizeChanged;
        }

        public void SendItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (ItemSelected != null)
            {
                ItemSelected(sender, e);
            }
        }

        /// <summary>
        /// Only locates the matching view; scrolling happens later, through OnPropertyLoaded or a
        /// direct call to ScrollToCurrentItem.
        /// </summary>
        public void SetCurrentItem(object item, bool right = true)
        {
            currentItemObject = item;
            SetCurrentItemView(right);
        }

        /// <summary>
        /// Scrolls only once items exist and both viewport and content have been measured, since
        /// the offsets are computed from those sizes.
        /// </summary>
        private void OnPropertyLoaded()
        {
            if (ItemsSource != null)
            {
                if (contentWidth > 0 && renderBoxWidth > 0 && contentHeight > 0 && renderBoxHeight > 0)
                {
                    ScrollToCurrentItem();
                }
            }
        }

        private void OnSizeChanged(object sender, EventArgs e)
        {
            renderBoxWidth = Width;
            renderBoxHeight = Height;
            OnPropertyLoaded();
        }

        private void OnContentSizeChanged(object sender, EventArgs e)
        {
            // Example: five copies stacked horizontally in a 2500-wide container give contentWidth
            // 500, the width of one copy, while the height is taken whole.
            double widthFactor = contentContainer.Orientation == StackOrientation.Horizontal ? contentLengthFactor : 1;
            double heightFactor = contentContainer.Orientation == StackOrientation.Horizontal ? 1 : contentLengthFactor;
            contentWidth = contentContainer.Width / widthFactor;
            contentHeight = contentContainer.Height / heightFactor;
            OnPropertyLoaded();
        }

        private void OnPropertyChanged(Object sender, PropertyChangedEventArgs e)
        {
            // A new source or template rebuilds every view, then relocates the current item among
            // the new children.
            if (e.PropertyName == "ItemsSource" || e.PropertyName == "ItemTemplate")
            {
                LoadItems();
                SetCurrentItemView();
                OnPropertyLoaded();
            }
            if (e.PropertyName == "Orientation")
            {
                // Keeps the stack's direction in line with the scroll direction so the copies are
                // laid out along the scrolling axis.
                contentContainer.Orientation = Orientation == ScrollOrientation.Vertical ? StackOrientation.Vertical : StackOrientation.Horizontal;
                OnPropertyLoaded();
            }
        }

        /// <summary>
        /// Does nothing until both template and source are set; otherwise replaces all children
        /// with five consecutive copies.
        /// </summary>
        private void LoadItems()
        {
            if (ItemTemplate == null || ItemsSource == null)
                return;
            contentContainer.Children.Clear();
            for (int i = 0; i < contentLengthFactor; i++)
            {
                AddItemsSourceToLayout();
            }
            Content = contentContainer;
        }

        private void SetCurrentItemView(bool right = true)
        {
            try
            {
                if (currentItemObject != null)
                {
                    // The search starts at the current view or, when there is none, at the middle
                    // child, so a first match lands in the middle copy: with 5 items in 25
                    // children it starts at index 12.
                    int index = contentContainer.Children.IndexOf(currentItemView);
                    if (index == -1)
                    {
                        index = contentContainer.Children.Count / 2;
                    }

                    // Searching right matches on the Stream hash field, while searching left
                    // compares binding contexts by reference; with no match the current view is
                    // left as it was.
                    if (right)
                    {
                        for (int i = index; i < contentContainer.Children.Count; i++)
                        {
                            var view = contentContainer.Children[i];
                            if (((Stream)view.BindingContext).hash == ((Stream)currentItemObject).hash)
                            {
                                index = i;
                                currentItemView = view;
                                break;
                            }
                        }
                    }
                    else
                    {
                        for (int i = index; i >= 0; i--)
                        {
                            var view = contentContainer.Children[i];
                            if (view.BindingContext == currentItemObject)
                            {
                                index = i;
                                currentItemView = view;
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception) { }

        }

        public void ScrollToCurrentItem()
        {
            // Blocks the calling thread for 100 ms before reading the current view and sizes.
            Thread.Sleep(100);
            if (currentItemView == null)
                return;
            bool found = false;
            int foundIndex = 0;
            if (contentContainer.Children.Contains(currentItemView))
            {
                found = true;
                foundIndex = contentContainer.Children.IndexOf(currentItemView);
            }
            if (found)
            {
                // Every copy of the current item is widened, not only the chosen view, because
                // matching is by hash.
                foreach (View item in contentContainer.Children)
                {
                    if (((Stream)item.BindingContext).hash == ((Stream)currentItemView.BindingContext).hash)
                        item.WidthRequest = StreamItemWidthSelected;
                    else
                        item.WidthRequest = StreamItemWidth;
                }

                if (Orientation == ScrollOrientation.Horizontal && contentWidth > 0 && renderBoxWidth > 0)
                {
                    try
                    {
                        // Sums widths plus a 6-unit gap for the children before foundIndex - 1,
                        // starting at -3; example: foundIndex 12 with 100-wide items gives -3 + 11
                        // * 106 = 1163, so the item before the current one is at the left edge.
                        double x = -3;
                        for (int j = 0; j < foundIndex - 1; j++)
                        {
                            x += contentContainer.Children[j].WidthRequest + 6;
                        }

                        double minX = 0;
                        double maxX = contentContainer.Width - renderBoxWidth;

                        lastScrollX = x;

                        // A target before the start or past the end shifts by one copy, and the
                        // current view moves to the same item in the next or previous copy; with
                        // 25 children the index changes by 5.
                        if (lastScrollX <= minX)
                        {
                            lastScrollX += contentWidth;
                            var index = contentContainer.Children.IndexOf(currentItemView);
                            currentItemView = contentContainer.Children[index + contentContainer.Children.Count / contentLengthFactor];
                        }

                        if (lastScrollX >= maxX)
                        {
                            lastScrollX -= contentWidth;
                            var index = contentContainer.Children.IndexOf(currentItemView);
                            currentItemView = contentContainer.Children[index - contentContainer.Children.Count / contentLengthFactor];
                        }

                        // The scroll runs on the main thread after a short delay so the width
                        // changes above can be laid out first.
                        Device.BeginInvokeOnMainThread(async () => {
                            try
                            {
                                await Task.Delay(100);
                                await ScrollToAsync(lastScrollX, lastScrollY, true);
                            }
                            catch (Exception) { }
                        });
                    }
                    catch (Exception) { }

                }
            }
        }

        /// <summary>
        /// Moves the target by one item plus the 6-unit gap, e.g. 106 for 100-wide items, and
        /// animates there; the current item does not change.
        /// </summary>
        internal void Scroll(bool right)
        {
            if (right)
                lastScrollX += StreamItemWidth + 6;
            else
                lastScrollX -= StreamItemWidth + 6;
            Device.BeginInvokeOnMainThread(async () => {
                try
                {
                    await Task.Delay(100);
                    await ScrollToAsync(lastScrollX, lastScrollY, true);
                }
                catch (Exception) { }

            });
        }

        /// <summary>
        /// ScrollToAsync raises Scrolled again, so this flag keeps a jump from re-entering the
        /// handler.
        /// </summary>
        bool isBusy = false;
        private async void OnScrolled(Object sender, ScrolledEventArgs e)
        {
            if (!isBusy)
            {
                isBusy = true;

                if (contentContainer.Orientation != StackOrientation.Vertical)
                {

                    try
                    {
                        // Moving right and within 50 of the far end: jump back one copy without
                        // animation, so the same items stay on screen while leaving room to keep
                        // scrolling.
                        if (ScrollX > lastScrollX)
                        {
                            if (ScrollX > ContentSize.Width - Width - 50)
                            {
                                await Task.Delay(100);
                                await ScrollToAsync(ScrollX - contentWidth, 0, false);
                                lastScrollX -= contentWidth;
                            }
                        }
                        if (ScrollX < lastScrollX)
                        {
                            // Moving left and within 50 of the start: jump forward one copy the
                            // same way.
                            if (ScrollX < 50)
                            {
                                await Task.Delay(100);
                                await ScrollToAsync(ScrollX + contentWidth, 0, false);
                                lastScrollX += contentWidth;
                            }
                        }
                    }
                    catch (Exception) { }
                    // Whatever happened above, the position now reached becomes the reference for
                    // the next direction check.
                    lastScrollX = ScrollX;
                }
                isBusy = false;
            }
        }

        /// <summary>
        /// Builds a fresh view for each item; a ViewCell template contributes its View, and a
        /// template that is neither ViewCell nor View skips the item.
        /// </summary>
        private void AddItemsSourceToLayout()
        {
            foreach (var item in ItemsSource)
            {
                View view = null;
                var template = ItemTemplate.CreateContent();
                if (template is ViewCell)
                {
                    view = (template as ViewCell).View;
                }
                else if (template is View)
                {
                    view = (template as View);
                }
                else
                {
                    continue;
                }
                // The tap command receives the tapped view itself as its parameter, makes it
                // current, scrolls to it and then raises ItemSelected with that view.
                view.GestureRecognizers.Add(new TapGestureRecognizer()
                {
                    Command = new Command(o =>
                    {
                        try
                        {
                            currentItemView = o as View;
                            ScrollToCurrentItem();
                            SendItemSelected(this, new SelectedItemChangedEventArgs(o));
                        }
                        catch (Exception) { }
                    }),
                    CommandParameter = view
                });
                view.BindingContext = item;
                contentContainer.Children.Add(view);
            }
        }
    }
}
