/*
 * Edits a duration as a TimeSpan on top of a numeric editor whose Value holds the total seconds.
 * TimeSpanValue is the central value: changing it rewrites the Days, Hours, Minutes and Seconds
 * fields and Value, while a change to any field or to Value rebuilds TimeSpanValue. Field changes
 * carry overflow upward: 60 seconds into minutes, 60 minutes into hours and 24 hours into days.
 * The m_nInternalLocks counter keeps the two directions from feeding back into each other.
 * MaxTimeSpanValue clamps the value and decides which fields are editable, the Accuracy and the
 * maximum tooltip.
 */
using System;
using System.Globalization;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SellaNex.Composer.Controls
{
    public class TimeSpanEditor : IFWNumberTypeEditor
    {
        /// <summary>
        /// This is a nesting counter, not a flag: each internal write increments it and decrements
        /// it afterwards, and while it is above zero UpdateTimeSpanFromSeparateValues and
        /// OnValueChanged return early. Carry handlers run inside another handler's lock, so a bool
        /// would be cleared by the inner handler while the outer one is still writing.
        /// </summary>
        protected int m_nInternalLocks;

        #region TimeSpanValue Property
        public static readonly DependencyProperty TimeSpanValueProperty =
            DependencyProperty.Register("TimeSpanValue", typeof(TimeSpan), typeof(TimeSpanEditor),
            new FrameworkPropertyMetadata(TimeSpan.Zero, OnTimeSpanValueChanged, CoerceTimeSpanValue));

        public TimeSpan TimeSpanValue
        {
            get { return (TimeSpan)GetValue(TimeSpanValueProperty); }
            set { SetValue(TimeSpanValueProperty, value); }
        }

        private static void OnTimeSpanValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TimeSpanEditor crEditorTimeSpan = (TimeSpanEditor)d;
            TimeSpan oldTimeSpanValue = (TimeSpan)e.OldValue;
            TimeSpan newTimeSpanValue = crEditorTimeSpan.TimeSpanValue;
            crEditorTimeSpan.OnTimeSpanValueChanged(oldTimeSpanValue, newTimeSpanValue);
        }

        /// <summary>
        /// Writes the duration into the fields and Value under the lock, so none of these writes
        /// rebuilds TimeSpanValue. For example, 1 day 2 h 3 min 4 s 500 ms gives Days 1, Hours 2,
        /// Minutes 3, Seconds 4.5 and Value 93784.5.
        /// </summary>
        protected virtual void OnTimeSpanValueChanged(TimeSpan oldTimeSpanValue, TimeSpan newTimeSpanValue)
        {
            ++m_nInternalLocks;
            Days = newTimeSpanValue.Days;
            Hours = newTimeSpanValue.Hours;
            Minutes = newTimeSpanValue.Minutes;
            Seconds = Math.Round(newTimeSpanValue.Seconds + newTimeSpanValue.Milliseconds / 1000.0, 3);

            // Value is written last. The OnValueChanged override sees the lock and does not turn
            // this write back into a TimeSpan.
            Value = newTimeSpanValue.TotalSeconds;
            --m_nInternalLocks;
        }

        /// <summary>
        /// Only the upper bound is applied, read from MaxTimeSpanValue at coercion time, so a value
        /// above the maximum is stored as the maximum itself.
        /// </summary>
        private static object CoerceTimeSpanValue(DependencyObject d, object value)
        {
            TimeSpanEditor crEditorTimeSpan = (TimeSpanEditor)d;
            TimeSpan timValue = (TimeSpan)value;
            if (timValue > crEditorTimeSpan.MaxTimeSpanValue)
                timValue = crEditorTimeSpan.MaxTimeSpanValue;
            return timValue;
        }
        #endregion

        #region MaxTimeSpanValue Property
        public static readonly DependencyProperty MaxTimeSpanValueProperty =
            DependencyProperty.Register("MaxTimeSpanValue", typeof(TimeSpan), typeof(TimeSpanEditor),
            new FrameworkPropertyMetadata(TimeSpan.MaxValue, OnMaxTimeSpanValueChanged, CoerceMaxTimeSpanValue));

        public TimeSpan MaxTimeSpanValue
        {
            get { return (TimeSpan)GetValue(MaxTimeSpanValueProperty); }
            set { SetValue(MaxTimeSpanValueProperty, value); }
        }

        private static void OnMaxTimeSpanValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TimeSpanEditor crEditorTimeSpan = (TimeSpanEditor)d;
            TimeSpan oldMaxTimeSpanValue = (TimeSpan)e.OldValue;
            TimeSpan newMaxTimeSpanValue = crEditorTimeSpan.MaxTimeSpanValue;
            crEditorTimeSpan.OnMaxTimeSpanValueChanged(oldMaxTimeSpanValue, newMaxTimeSpanValue);
        }

        /// <summary>
        /// Mirrors the maximum into the base MaxValue in seconds and pulls a too-large current
        /// value back. It also decides which fields may be edited, recomputes the arc end and picks
        /// Accuracy from the size of the new maximum.
        /// </summary>
        protected virtual void OnMaxTimeSpanValueChanged(TimeSpan oldMaxTimeSpanValue, TimeSpan newMaxTimeSpanValue)
        {
            MaxValue = newMaxTimeSpanValue.TotalSeconds;

            if (TimeSpanValue > newMaxTimeSpanValue)
                TimeSpanValue = TimeSpan.FromSeconds(Math.Floor(newMaxTimeSpanValue.TotalSeconds));

            // These checks read totals, so a maximum of exactly 1 h still allows minute editing.
            SetCanEditMinutes(newMaxTimeSpanValue.TotalMinutes >= 1);
            SetCanEditHours(newMaxTimeSpanValue.TotalHours >= 1);
            SetCanEditDays(newMaxTimeSpanValue.Days > 0);

            if (m_refPART_Arc != null)
            {
                // The arc end follows Value as m_dA * Value + m_dB, rounded to two decimals.
                m_refPART_Arc.EndAngle = Math.Round(m_dA * Value + m_dB, 2);
            }

            // Accuracy is chosen by the largest editable unit. For example, a maximum of 5 days
            // gives 21600, 2 days gives 3600, 5 h gives 1200, 2 h 30 min gives 60, 10 min gives
            // 20, and 45 s gives 1.
            if (newMaxTimeSpanValue == TimeSpan.MaxValue)
                Accuracy = 1;
            else
                if (CanEditDays)
                {
                    if (newMaxTimeSpanValue.Days > 3)
                        Accuracy = 21600;
                    else
                        Accuracy = 3600;
                }
                else
                    if (CanEditHours)
                    {
                        if (newMaxTimeSpanValue.Hours > 3)
                            Accuracy = 1200;
                        else
                            Accuracy = 60;
                    }
                    else
                        if (CanEditMinutes && newMaxTimeSpanValue.Minutes > 3)
                            Accuracy = 20;
                        else
                            Accuracy = 1;
        }

        /// <summary>
        /// A maximum of zero or less becomes TimeSpan.MaxValue, which the Accuracy and tooltip code
        /// treat as having no limit.
        /// </summary>
        private static object CoerceMaxTimeSpanValue(DependencyObject d, object value)
        {
            TimeSpanEditor crEditorTimeSpan = (TimeSpanEditor)d;
            TimeSpan timMaxValue = (TimeSpan)value;
            if (timMaxValue <= TimeSpan.Zero)
                return TimeSpan.MaxValue;
            return timMaxValue;
        }
        #endregion

        #region Seconds Property
        public static readonly DependencyProperty SecondsProperty =
            DependencyProperty.Register("Seconds", typeof(double), typeof(TimeSpanEditor),
            new FrameworkPropertyMetadata((double)(0), OnSecondsChanged, CoerceSeconds));

        public double Seconds
        {
            get { return (double)GetValue(SecondsProperty); }
            set { SetValue(SecondsProperty, value); }
        }

        private static void OnSecondsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TimeSpanEditor crEditorTimeSpan = (TimeSpanEditor)d;
            double oldSeconds = (double)e.OldValue;
            double newSeconds = crEditorTimeSpan.Seconds;
            crEditorTimeSpan.OnSecondsChanged(oldSeconds, newSeconds);
        }

        /// <summary>
        /// Seconds of 60 or more are split into whole minutes and a remainder under the lock. For
        /// example, 125.5 adds 2 to Minutes and leaves Seconds at 5.5, which can in turn carry into
        /// Hours and Days through their own handlers. TimeSpanValue is rebuilt only once, after the
        /// lock is released.
        /// </summary>
        protected virtual void OnSecondsChanged(double oldSeconds, double newSeconds)
        {
            // update minutes
            double dMinutes = newSeconds / 60.0;
            if (dMinutes >= 1.0)
            {
                ++m_nInternalLocks;
                Minutes += (int)Math.Floor(dMinutes);
                // Writing the remainder re-enters this handler with a value below 60, so no
                // further carry happens, and its rebuild is skipped by the lock.
                Seconds = Math.Round((newSeconds % 60.0), 3);
                --m_nInternalLocks;
            }

            UpdateTimeSpanFromSeparateValues();
        }

        /// <summary>
        /// Rounds to milliseconds and raises negative input to zero. There is no upper bound here,
        /// since 60 and above is carried into minutes by the change handler.
        /// </summary>
        private static object CoerceSeconds(DependencyObject d, object value)
        {
            TimeSpanEditor crEditorTimeSpan = (TimeSpanEditor)d;
            double dValue = (double)value;
            dValue = Math.Round(dValue, 3);
            dValue = Math.Max(dValue, 0);
            return dValue;
        }
        #endregion

        #region Minutes Property
        public static readonly DependencyProperty MinutesProperty =
            DependencyProperty.Register("Minutes", typeof(int), typeof(TimeSpanEditor),
            new FrameworkPropertyMetadata(0, OnMinutesChanged, CoerceMinutes));

        public int Minutes
        {
            get { return (int)GetValue(MinutesProperty); }
            set { SetValue(MinutesProperty, value); }
        }

        private static void OnMinutesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TimeSpanEditor crEditorTimeSpan = (TimeSpanEditor)d;
            int oldMinutes = (int)e.OldValue;
            int newMinutes = crEditorTimeSpan.Minutes;
            crEditorTimeSpan.OnMinutesChanged(oldMinutes, newMinutes);
        }

        /// <summary>
        /// Minutes of 60 or more move into Hours the same way; for example, 135 adds 2 hours and
        /// leaves 15 minutes.
        /// </summary>
        protected virtual void OnMinutesChanged(int oldMinutes, int newMinutes)
        {
            // update hours
            double dHours = newMinutes / 60.0;
            if (dHours >= 1.0)
            {
                ++m_nInternalLocks;
                Hours += (int)Math.Floor(dHours);
                Minutes = newMinutes % 60;
                --m_nInternalLocks;
            }

            UpdateTimeSpanFromSeparateValues();
        }

        private static object CoerceMinutes(DependencyObject d, object value)
        {
            TimeSpanEditor crEditorTimeSpan = (TimeSpanEditor)d;
            int nValue = (int)value;
            nValue = Math.Max(nValue, 0);
            return nValue;
        }
        #endregion

        #region Hours Property
        public static readonly DependencyProperty HoursProperty =
            DependencyProperty.Register("Hours", typeof(int), typeof(TimeSpanEditor),
            new FrameworkPropertyMetadata(0, OnHoursChanged, CoerceHours));

        public int Hours
        {
            get { return (int)GetValue(HoursProperty); }
            set { SetValue(HoursProperty, value); }
        }

        private static void OnHoursChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TimeSpanEditor crEditorTimeSpan = (TimeSpanEditor)d;
            int oldHours = (int)e.OldValue;
            int newHours = crEditorTimeSpan.Hours;
            crEditorTimeSpan.OnHoursChanged(oldHours, newHours);
        }

        protected virtual void OnHoursChanged(int oldHours, int newHours)
        {
            // update days
            double dDays = newHours / 24.0;
            // Hours of 24 or more carry into Days; for example, 50 adds 2 days and leaves 2 hours.
            if (dDays >= 1.0)
            {
                ++m_nInternalLocks;
                Days += (int)Math.Floor(dDays);
                Hours = newHours % 24;
                --m_nInternalLocks;
            }

            UpdateTimeSpanFromSeparateValues();
            // A non-zero hour count turns hour editing on only when the maximum's Hours component
            // is above zero, so a maximum of exactly 1 day does not enable it here. This method
            // never turns hour editing off.
            if (Hours > 0)
            {
                if (MaxTimeSpanValue.Hours > 0)
                    SetCanEditHours(true);
            }
        }

        private static object CoerceHours(DependencyObject d, object value)
        {
            TimeSpanEditor crEditorTimeSpan = (TimeSpanEditor)d;
            int nValue = (int)value;
            nValue = Math.Max(nValue, 0);
            return nValue;
        }
        #endregion

        #region Days Property
        public static readonly DependencyProperty DaysProperty =
            DependencyProperty.Register("Days", typeof(int), typeof(TimeSpanEditor),
            new FrameworkPropertyMetadata(0, OnDaysChanged, CoerceDays));

        public int Days
        {
            get { return (int)GetValue(DaysProperty); }
            set { SetValue(DaysProperty, value); }
        }

        private static void OnDaysChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TimeSpanEditor crEditorTimeSpan = (TimeSpanEditor)d;
            int oldDays = (int)e.OldValue;
            int newDays = crEditorTimeSpan.Days;
            crEditorTimeSpan.OnDaysChanged(oldDays, newDays);
        }

        protected virtual void OnDaysChanged(int oldDays, int newDays)
        {
            UpdateTimeSpanFromSeparateValues();
            // A positive day count turns day editing on only when the maximum holds at least one
            // whole day.
            if (newDays > 0)
            {
                if (MaxTimeSpanValue.Days > 0)
                    SetCanEditDays(true);
            }
        }

        private static object CoerceDays(DependencyObject d, object value)
        {
            TimeSpanEditor crEditorTimeSpan = (TimeSpanEditor)d;
            int nValue = (int)value;
            nValue = Math.Max(nValue, 0);
            return nValue;
        }
        #endregion

        #region CanEditDays ReadOnly Property
        /// <summary>
        /// These flags can be changed only through the protected setters. They start with days and
        /// hours off and minutes on, and OnMaxTimeSpanValueChanged recomputes them from the
        /// maximum.
        /// </summary>
        private static readonly DependencyPropertyKey CanEditDaysPropertyKey =
            DependencyProperty.RegisterReadOnly("CanEditDays", typeof(bool), typeof(TimeSpanEditor),
            new FrameworkPropertyMetadata(false));
        public static readonly DependencyProperty CanEditDaysProperty = CanEditDaysPropertyKey.DependencyProperty;

        public bool CanEditDays
        {
            get { return (bool)GetValue(CanEditDaysProperty); }
        }

        protected void SetCanEditDays(bool value)
        {
            SetValue(CanEditDaysPropertyKey, value);
        }
        #endregion

        #region CanEditHours ReadOnly Property
        private static readonly DependencyPropertyKey CanEditHoursPropertyKey =
            DependencyProperty.RegisterReadOnly("CanEditHours", typeof(bool), typeof(TimeSpanEditor),
            new FrameworkPropertyMetadata(false));
        public static readonly DependencyProperty CanEditHoursProperty = CanEditHoursPropertyKey.DependencyProperty;

        public bool CanEditHours
        {
            get { return (bool)GetValue(CanEditHoursProperty); }
        }

        protected void SetCanEditHours(bool value)
        {
            SetValue(CanEditHoursPropertyKey, value);
        }
        #endregion

        #region CanEditMinutes ReadOnly Property
        private static readonly DependencyPropertyKey CanEditMinutesPropertyKey =
            DependencyProperty.RegisterReadOnly("CanEditMinutes", typeof(bool), typeof(TimeSpanEditor),
            new FrameworkPropertyMetadata(true));
        public static readonly DependencyProperty CanEditMinutesProperty = CanEditMinutesPropertyKey.DependencyProperty;

        public bool CanEditMinutes
        {
            get { return (bool)GetValue(CanEditMinutesProperty); }
        }

        protected void SetCanEditMinutes(bool value)
        {
            SetValue(CanEditMinutesPropertyKey, value);
        }
        #endregion

        /// <summary>
        /// Points the default style key at this type, so a theme style for TimeSpanEditor is looked
        /// up instead of the base editor's.
        /// </summary>
        static TimeSpanEditor()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TimeSpanEditor), new FrameworkPropertyMetadata(typeof(TimeSpanEditor)));
        }

        /// <summary>
        /// The default maximum TimeSpan.MaxValue never raises OnMaxTimeSpanValueChanged, so the
        /// base limits and Accuracy for the unlimited case are set here directly.
        /// </summary>
        public TimeSpanEditor()
        {
            MinValue = 0;
            MaxValue = TimeSpan.MaxValue.TotalSeconds;
            Accuracy = 1;
        }

        /// <summary>
        /// A Value change made outside the lock becomes a TimeSpanValue, which is then coerced
        /// against the maximum and written back into the fields.
        /// </summary>
        protected override void OnValueChanged(double oldValue, double newValue)
        {
            base.OnValueChanged(oldValue, newValue);
            if (m_nInternalLocks > 0)
                return;

            TimeSpanValue = TimeSpan.FromSeconds(newValue);
        }

        /// <summary>
        /// Rebuilds TimeSpanValue from the four fields, splitting Seconds into whole seconds and
        /// milliseconds: 5.25 gives 5 s and 250 ms. The result is coerced against the maximum, and
        /// when it changes, OnTimeSpanValueChanged writes the possibly clamped parts back into the
        /// fields.
        /// </summary>
        protected void UpdateTimeSpanFromSeparateValues()
        {
            if (m_nInternalLocks > 0)
                return;

            int nSeconds = (int)Math.Floor(Seconds);
            double dMilliseconds = Math.Round(Seconds % 1, 3);
            int nMilliseconds = (int)(dMilliseconds * 1000);
            TimeSpanValue = new TimeSpan(Days, Hours, Minutes, nSeconds, nMilliseconds);
        }

        /// <summary>
        /// Keys are handled only when they come from a TextBox within the control; any other source
        /// is left alone.
        /// </summary>
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            TextBox crActiveTextBox = e.OriginalSource as TextBox;
            if (crActiveTextBox == null)
                return;

            if (e.Key == Key.Return)
            {
                crActiveTextBox.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                e.Handled = true;
            }

            int nValueChange = 0;
            if (e.Key == Key.Up)
                nValueChange = 1;
            if (e.Key == Key.Down)
                nValueChange = -1;

            // Up and Down add or subtract 1 from the focused text box's number, parsing with the
            // current culture first and then the invariant culture. The result is written back in
            // the current culture, so "7" becomes "8" on Up. The key is consumed even when the
            // text does not parse.
            if (nValueChange != 0)
            {
                double dTextBoxValue;
                if (double.TryParse(crActiveTextBox.Text, NumberStyles.Any, CultureInfo.CurrentCulture, out dTextBoxValue) ||
                    double.TryParse(crActiveTextBox.Text, NumberStyles.Any, CultureInfo.InvariantCulture, out dTextBoxValue))
                {
                    dTextBoxValue += nValueChange;
                    crActiveTextBox.Text = dTextBoxValue.ToString(CultureInfo.CurrentCulture);
                }
                e.Handled = true;
            }
        }

        /// <summary>
        /// Only a finite maximum gets a tooltip, placed on the mask part. Once a larger unit is
        /// printed, every smaller one follows even when zero, and seconds always show three
        /// millisecond digits. For example, 1 day 30 min gives "Max: 1d 0h 30min 0.000s", and 90.5
        /// s gives "Max: 1min 30.500s".
        /// </summary>
        protected override void UpdateMinMaxToolTip()
        {
            if (m_refPART_Mask == null)
                return;
            if (MaxTimeSpanValue < TimeSpan.MaxValue)
            {
                ToolTip crMaxToolTip = new ToolTip();
                StringBuilder crStringBuilder = new StringBuilder();
                crStringBuilder.Append("Max: ");
                bool bDisplayMore = false;
                if (MaxTimeSpanValue.Days > 0)
                {
                    crStringBuilder.Append(MaxTimeSpanValue.Days);
                    crStringBuilder.Append("d ");
                    bDisplayMore = true;
                }
                if (MaxTimeSpanValue.Hours > 0 || bDisplayMore)
                {
                    crStringBuilder.Append(MaxTimeSpanValue.Hours);
                    crStringBuilder.Append("h ");
                    bDisplayMore = true;
                }
                if (MaxTimeSpanValue.Minutes > 0 || bDisplayMore)
                {
                    crStringBuilder.Append(MaxTimeSpanValue.Minutes);
                    crStringBuilder.Append("min ");
                    bDisplayMore = true;
                }
                crStringBuilder.Append(MaxTimeSpanValue.Seconds);
                crStringBuilder.Append(".");
                crStringBuilder.Append(MaxTimeSpanValue.Milliseconds.ToString("000"));
                crStringBuilder.Append("s");

                crMaxToolTip.Content = crStringBuilder.ToString();
                m_refPART_Mask.ToolTip = crMaxToolTip;
            }
        }
    }
}
