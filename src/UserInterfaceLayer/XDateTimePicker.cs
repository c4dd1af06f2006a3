 using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace UserInterfaceLayer
{
    public class XDateTimePicker : StackLayout
    {

        /// String format
        public static readonly BindableProperty DateFormatProperty =
    BindableProperty.Create("DateFormat", typeof(string), typeof(XDateTimePicker), null, BindingMode.OneWay);
        /// String format
        public static readonly BindableProperty TimeFormatProperty =
    BindableProperty.Create("TimeFormat", typeof(string), typeof(XDateTimePicker), null, BindingMode.OneWay);
        /// DateTime to set to the picker
        public static readonly BindableProperty DateTimeProperty =
    BindableProperty.Create("DateTime", typeof(DateTime), typeof(XDateTimePicker), default(DateTime), BindingMode.OneWay);
        /// Maximum DateTime that the picker can set
        public static readonly BindableProperty MaximumDateProperty =
    BindableProperty.Create("MaximumDate", typeof(DateTime), typeof(XDateTimePicker), default(DateTime), BindingMode.OneWay);
        /// Minimum DateTime that the picker can set
        public static readonly BindableProperty MinimumDateProperty =
    BindableProperty.Create("MinimumDate", typeof(DateTime), typeof(XDateTimePicker), default(DateTime), BindingMode.OneWay);

        private DatePicker datePicker;
        private TimePicker timePicker;

        public XDateTimePicker()
        {
            Orientation = StackOrientation.Horizontal;

            // Defining DatePicker
            datePicker = new DatePicker();
            datePicker.DateSelected += XDateTimePicker_DateChanged;
            datePicker.Unfocused += XDateTimePicker_Unfocused;

            // Defining TimePicker
            timePicker = new TimePicker();
            timePicker.Unfocused += XDateTimePicker_TimePickerUnfocused;

            // This combats the Problem, that the TimePicker behaves differently on iOS and Android devices.
            if (Device.RuntimePlatform == Device.Android)
            {
                timePicker.PropertyChanged += TimePickerOnPropertyChanged;
            }

            // Setting a few layout definitions
            datePicker.VerticalOptions = LayoutOptions.CenterAndExpand;
            datePicker.HorizontalOptions = LayoutOptions.FillAndExpand;
            timePicker.VerticalOptions = LayoutOptions.CenterAndExpand;
            timePicker.HorizontalOptions = LayoutOptions.FillAndExpand;

            //Adding both pickers
            Children.Add(datePicker);
            Children.Add(timePicker);

            // When a different DateTime is set, set the TimePick- and DatePicker properties appropriately
            PropertyChanged += XDateTimePicker_PropertyChanged;
        }

        private void TimePickerOnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs propertyChangedEventArgs)
        {
            if (propertyChangedEventArgs.PropertyName == "Time")
            {
                XDateTimePicker_TimePickerUnfocused(null, null);
            }
        }

        private void XDateTimePicker_Unfocused(object sender, FocusEventArgs e)
        {
            if (Device.RuntimePlatform == Device.iOS)
            {
                timePicker.Focus();
            }
        }

        /// <summary>
        /// Gets or sets the DateFormat
        /// </summary>
        public string DateFormat
        {
            get { return (string)GetValue(DateFormatProperty); }
            set
            {
                try
                {
                    SetValue(DateFormatProperty, value);
                }
                catch (Exception exc)
                {
                    System.Diagnostics.Debug.WriteLine($"Error in XDateTimePicker: {exc}");
                }
            }
        }

        /// <summary>
        /// Gets or sets the TimeFormat
        /// </summary>
        public string TimeFormat
        {
            get { return (string)GetValue(TimeFormatProperty); }
            set
            {
                try
                {
                    SetValue(TimeFormatProperty, value);
                }
                catch (Exception exc)
                {
                    System.Diagnostics.Debug.WriteLine($"Error in XDateTimePicker: {exc}");
                }
            }
        }

        /// <summary>
        /// Gets or sets the DateTime.
        /// </summary>
        public DateTime DateTime
        {
            get { return (DateTime)GetValue(DateTimeProperty); }
            set
            {
                try
                {
                    SetValue(DateTimeProperty, value);
                }
                catch (Exception exc)
                {
                    System.Diagnostics.Debug.WriteLine($"Error in XDateTimePicker: {exc}");
                }
            }
        }

        /// <summary>
        /// Gets or sets the MaximumDate.
        /// </summary>
        public DateTime MaximumDate
        {
            get { return (DateTime)GetValue(MaximumDateProperty); }
            set
            {
                try
                {
                    SetValue(MaximumDateProperty, value);
                }
                catch (Exception exc)
                {
                    System.Diagnostics.Debug.WriteLine($"Error in XDateTimePicker: {exc}");
                }
            }
        }

        /// <summary>
        /// Gets or sets the MinimumDate.
        /// </summary>
        public DateTime MinimumDate
        {
            get { return (DateTime)GetValue(MinimumDateProperty); }
            set
            {
                try
                {
                    SetValue(MinimumDateProperty, value);
                }
                catch (Exception exc)
                {
                    System.Diagnostics.Debug.WriteLine($"Error in XDateTimePicker: {exc}");
                }
            }
        }

        /// Occurs when the picker closes and a different date has been set. Registered listeners receive a <see cref="DateChangedEventArgs"/> with details about the change.
        public event EventHandler<DateChangedEventArgs> DateSelected;
        public void SendDateSelected(object sender, DateChangedEventArgs e)
        {
            if (DateSelected != null)
                DateSelected(sender, e);
        }

        /// Set when the DatePicker is unfocused, but TimePicker isn't.
        DateTime newDate = new DateTime(0);

        /// Disables triggering events while the pickers are updated programmatically.
        bool triggeringEventsAllowed = true;

        /// <summary>
        /// Catches a switch from DatePicker to TimePicker
        /// </summary>
        private void XDateTimePicker_DateChanged(object sender, DateChangedEventArgs e)
        {
            // Only trigger if the date was not set programmatically
            if (triggeringEventsAllowed)
            {
                // Cache the new Date, to only throw new event when TimePicker is unfocused
                newDate = e.NewDate;

                // For some reason Android's TimePicker has to get focused after DatePicker unfocuses
                if (Device.RuntimePlatform == Device.Android)
                {
                    timePicker.Focus();
                }
            }
        }

        private async void XDateTimePicker_TimePickerUnfocused(object sender, EventArgs e)
        {
            // Fall back to the current date if no date has been selected yet
            if (newDate.CompareTo(new DateTime(0)) == 0)
            {
                newDate = System.DateTime.Now;
            }

            // Pause until TimePicker is really returned.
            await Task.Delay(200);
            newDate = newDate.Date.AddHours(timePicker.Time.Hours).AddMinutes(timePicker.Time.Minutes);
            FireDateSelectedEvent();

            // Setting Date to new Value, if new Value is actually new.
            if (RemoveSeconds(DateTime) != RemoveSeconds(newDate))
            {
                DateTime = newDate;
            }
        }

        /// Fires the DateSelected-Event, if Date has been changed.
        private void FireDateSelectedEvent()
        {
            if (triggeringEventsAllowed
                && RemoveSeconds(DateTime) != RemoveSeconds(newDate))
            {
                SendDateSelected(this, new DateChangedEventArgs(RemoveSeconds(DateTime), RemoveSeconds(newDate)));
            }
        }

        DateTime RemoveSeconds(DateTime value)
        {
            return value.AddTicks(-(value.Ticks % TimeSpan.TicksPerMinute));
        }

        private void XDateTimePicker_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            try
            {
                if (e.PropertyName == "DateTime")
                {
                    triggeringEventsAllowed = false;
                    datePicker.Date = DateTime.Date;
                    timePicker.Time = new TimeSpan(DateTime.Hour, DateTime.Minute, 0);
                    triggeringEventsAllowed = true;

                }

                if (e.PropertyName == "MinimumDate")
                {
                    datePicker.MinimumDate = MinimumDate;
                }

                if (e.PropertyName == "MaximumDate")
                {
                    datePicker.MaximumDate = MaximumDate;
                }

                if (e.PropertyName == "DateFormat")
                {
                    datePicker.Format = DateFormat;
                }

                if (e.PropertyName == "TimeFormat")
                {
                    timePicker.Format = TimeFormat;
                }

                if (Device.RuntimePlatform == Device.Android)
                {
                    newDate = DateTime;
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
