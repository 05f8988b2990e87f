/*
 * Switches a ScrollViewer's scroll bars between Visible and Hidden depending on whether its
 * content is larger than its viewport. On attach, the four dependency properties are bound to the
 * viewer's extent and viewport sizes, so any size change raises OnSomethingChanged, which
 * recomputes both bars in SomethingChanged. A bar set to Disabled is left alone; any other
 * setting, Auto included, is replaced by Visible or Hidden on the first change.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Interactivity;

namespace SellaNex.Composer.View.Behaviors
{
  public class ScrollBarVisibilityBehavior : Behavior<ScrollViewer>
  {
    #region Properties

    public double ExtentWidth
    {
      get { return (double)GetValue(ExtentWidthProperty); }
      set { SetValue(ExtentWidthProperty, value); }
    }
    public double ExtentHeight
    {
      get { return (double)GetValue(ExtentHeightProperty); }
      set { SetValue(ExtentHeightProperty, value); }
    }
    public double ViewportHeight
    {
      get { return (double)GetValue(ViewportHeightProperty); }
      set { SetValue(ViewportHeightProperty, value); }
    }
    public double ViewportWidth
    {
      get { return (double)GetValue(ViewportWidthProperty); }
      set { SetValue(ViewportWidthProperty, value); }
    }

    /// <summary>
    /// All four mirror properties start at 0.0 and share one callback, so a change in any single
    /// size reevaluates both bars.
    /// </summary>
    public static readonly DependencyProperty ExtentWidthProperty =
      DependencyProperty.Register("ExtentWidth", typeof(double), typeof(ScrollBarVisibilityBehavior), new PropertyMetadata(0.0, OnSomethingChanged));
    public static readonly DependencyProperty ExtentHeightProperty =
      DependencyProperty.Register("ExtentHeight", typeof(double), typeof(ScrollBarVisibilityBehavior), new PropertyMetadata(0.0, OnSomethingChanged));
    public static readonly DependencyProperty ViewportHeightProperty =
      DependencyProperty.Register("ViewportHeight", typeof(double), typeof(ScrollBarVisibilityBehavior), new PropertyMetadata(0.0, OnSomethingChanged));
    public static readonly DependencyProperty ViewportWidthProperty =
      DependencyProperty.Register("ViewportWidth", typeof(double), typeof(ScrollBarVisibilityBehavior), new PropertyMetadata(0.0, OnSomethingChanged));

    #endregion Properties

    #region Static methods

    private static void OnSomethingChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
    {
      var behavior = (ScrollBarVisibilityBehavior)o;
      behavior.SomethingChanged();
    }

    #endregion Static methods

    #region Override Base methods

    protected override void OnAttached()
    {
      base.OnAttached();

      // Each binding is a new object with the viewer as its source, so the viewer's sizes flow
      // into this behavior and raise its change callback.
      var widthBinding = new Binding()
      {
        Source = AssociatedObject,
        Path = new PropertyPath("ExtentWidth")
      };
      BindingOperations.SetBinding(this, ExtentWidthProperty, widthBinding);

      widthBinding = new Binding()
      {
        Source = AssociatedObject,
        Path = new PropertyPath("ExtentHeight")
      };
      BindingOperations.SetBinding(this, ExtentHeightProperty, widthBinding);

      widthBinding = new Binding()
      {
        Source = AssociatedObject,
        Path = new PropertyPath("ViewportWidth")
      };
      BindingOperations.SetBinding(this, ViewportWidthProperty, widthBinding);

      widthBinding = new Binding()
      {
        Source = AssociatedObject,
        Path = new PropertyPath("ViewportHeight")
      };
      BindingOperations.SetBinding(this, ViewportHeightProperty, widthBinding);
    }

    #endregion Override Base methods 

    #region Methods

    /// <summary>
    /// The bound ExtentHeight and ExtentWidth act only as a guard for empty content, while the
    /// comparison reads the viewer's live values. Example: extent 800 and viewport 600 gives
    /// Visible; extent 400 and viewport 600 gives Hidden; extent 0 gives Hidden whatever the
    /// viewport is.
    /// </summary>
    private void SomethingChanged()
    {
      if (AssociatedObject != null)
      {
        // Disabled is never overwritten, so a direction turned off by the owner stays off.
        if (AssociatedObject.VerticalScrollBarVisibility != ScrollBarVisibility.Disabled)
        {
          if (ExtentHeight > 0)
          {
            if (AssociatedObject.ExtentHeight > AssociatedObject.ViewportHeight)
            {
              AssociatedObject.VerticalScrollBarVisibility = ScrollBarVisibility.Visible;
            }
            else
            {
              AssociatedObject.VerticalScrollBarVisibility = ScrollBarVisibility.Hidden;
            }
          }
          else
          {
            AssociatedObject.VerticalScrollBarVisibility = ScrollBarVisibility.Hidden;
          }
        }
        // Same rule horizontally, using the width values.
        if (AssociatedObject.HorizontalScrollBarVisibility != ScrollBarVisibility.Disabled)
        {
          if (ExtentWidth > 0)
          {
            if (AssociatedObject.ExtentWidth > AssociatedObject.ViewportWidth)
            {
              AssociatedObject.HorizontalScrollBarVisibility = ScrollBarVisibility.Visible;
            }
            else
            {
              AssociatedObject.HorizontalScrollBarVisibility = ScrollBarVisibility.Hidden;
            }
          }
          else
          {
            AssociatedObject.HorizontalScrollBarVisibility = ScrollBarVisibility.Hidden;
          }
        }
      }
    }

    #endregion Methods
  }
}
