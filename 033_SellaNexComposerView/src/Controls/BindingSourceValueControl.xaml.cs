/*
 * Shows a binding's current value in one of three elements: a colour rectangle, a text block or a
 * data-feed icon. For every handled type exactly one of them is made visible. The display is
 * refreshed on each CurrentValue change and once on Loaded, because updates before loading are
 * skipped. ShowIcons decides whether colours and data feeds are drawn as graphics or as text. It
 * is a plain field, so changing it does not redraw anything until the next value change.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using SellaNex.Common;
using SellaNex.Composer.Common;
using SellaNex.Interfaces;

namespace SellaNex.Composer.View.Controls
{
  /// <summary>
  /// Interaction logic for BindingSourceValueControl.xaml
  /// </summary>
  public partial class BindingSourceValueControl : UserControl
  {
    #region Dependency Properties

    public static readonly DependencyProperty CurrentValueProperty =
      DependencyProperty.Register("CurrentValue", typeof(object), typeof(BindingSourceValueControl), new FrameworkPropertyMetadata(null, OnCurrentValueChanged));

    public object CurrentValue
    {
      get { return GetValue(CurrentValueProperty); }
      set { SetValue(CurrentValueProperty, value); }
    }

    private static void OnCurrentValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      var behavior = (BindingSourceValueControl)d;

      var oldCurrentValue = e.OldValue;
      var newCurrentValue = behavior.CurrentValue;
      behavior.OnCurrentValueChanged(oldCurrentValue, newCurrentValue);
    }

    #endregion

    public BindingSourceValueControl()
    {
      InitializeComponent();

      this.Loaded += OnLoaded;
    }

    #region Events Methods

    protected void OnLoaded(object sender, RoutedEventArgs e)
    {
      // Unhooked after the first load, so later Loaded events do not refresh the display; value
      // changes still do.
      this.Loaded -= OnLoaded;

      // Initialize the displayed value
      UpdateDisplayedValue();
    }

    protected virtual void OnCurrentValueChanged(object oldCurrentValue, object newCurrentValue)
    {
      UpdateDisplayedValue();
    }

    #endregion

    #region Methods

    private void UpdateDisplayedValue()
    {
      try
      {
        // A null value, or a type that matches no branch, leaves the three elements as they were,
        // so the previous value stays on screen.
        if (IsLoaded && CurrentValue != null)
        {
          if (CurrentValue is IFWColor)
          {
            if (b_showIcons)
            {
              IFWColor color = CurrentValue as IFWColor;
              rctColorValue.Visibility = Visibility.Visible;
              rctColorValue.Fill = new SolidColorBrush(Color.FromRgb(color.R, color.G, color.B));
              txtTextValue.Visibility = Visibility.Collapsed;
              icoDataFeedImage.Visibility = Visibility.Collapsed;
            }
            else
            {
              rctColorValue.Visibility = Visibility.Collapsed;
              icoDataFeedImage.Visibility = Visibility.Collapsed;
              txtTextValue.Visibility = Visibility.Visible;
              txtTextValue.Text = Convert.ToString(CurrentValue);
            }
          }
          else if (CurrentValue is string ||
            CurrentValue is bool ||
            CurrentValue is int ||
            CurrentValue is long ||
            CurrentValue is float && !float.IsNaN((float)CurrentValue) ||
            CurrentValue is double && !double.IsNaN((double)CurrentValue))
          {
            // NaN floats and doubles skip this branch and match nothing later, so they leave the
            // old display. Other values use the invariant culture, so 1.5 shows as "1.5" in any
            // locale.
            rctColorValue.Visibility = Visibility.Collapsed;
            txtTextValue.Visibility = Visibility.Visible;
            icoDataFeedImage.Visibility = Visibility.Collapsed;
            txtTextValue.Text = Convert.ToString(CurrentValue, CultureInfo.InvariantCulture);
          }
          else if (CurrentValue is Uri)
          {
            rctColorValue.Visibility = Visibility.Collapsed;
            icoDataFeedImage.Visibility = Visibility.Collapsed;
            txtTextValue.Visibility = Visibility.Visible;
            try
            {
              // Only the last path segment is shown, decoded; a path ending in /My%20Report.pdf
              // shows "My Report.pdf". Any failure here is swallowed and leaves the old text.
              txtTextValue.Text = HttpUtility.UrlDecode((CurrentValue as Uri).Segments.LastOrDefault());
            }
            catch (Exception) { }
          }
          else if (CurrentValue is DateTime)
          {
            rctColorValue.Visibility = Visibility.Collapsed;
            icoDataFeedImage.Visibility = Visibility.Collapsed;
            txtTextValue.Visibility = Visibility.Visible;
            // The short date format follows the current culture, unlike the invariant formatting
            // used for numbers above.
            txtTextValue.Text = ((DateTime)CurrentValue).ToShortDateString();
          }
          else if (CurrentValue.GetType().IsEnum)
          {
            // Enums are wrapped in IconifiedEnumValue, and its Name is shown rather than the raw
            // ToString.
            IconifiedEnumValue enumValue = new IconifiedEnumValue((Enum)CurrentValue);
            rctColorValue.Visibility = Visibility.Collapsed;
            icoDataFeedImage.Visibility = Visibility.Collapsed;
            txtTextValue.Visibility = Visibility.Visible;
            txtTextValue.Text = enumValue.Name;
          }
          else if (CurrentValue is IIFWItemsCollection)
          {
            rctColorValue.Visibility = Visibility.Collapsed;
            if (b_showIcons)
            {
              txtTextValue.Visibility = Visibility.Collapsed;
              icoDataFeedImage.Visibility = Visibility.Visible;
            }
            else
            {
              txtTextValue.Visibility = Visibility.Visible;
              txtTextValue.Text = "[Data feed]";
              icoDataFeedImage.Visibility = Visibility.Collapsed;
            }
          }
        }
      }
      catch (Exception)
      {
        // Problem in the binding: hide everything.
        rctColorValue.Visibility = Visibility.Collapsed;
        txtTextValue.Visibility = Visibility.Collapsed;
        icoDataFeedImage.Visibility = Visibility.Collapsed;
      }
    }

    #endregion

    #region properties

    /// <summary>
    /// Defaults to true and is read only while an update runs.
    /// </summary>
    private bool b_showIcons = true;
    public bool ShowIcons
    {
      get { return b_showIcons; }
      set { b_showIcons = value; }
    }

    #endregion
  }
}
