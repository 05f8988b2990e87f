/*
 * Loading indicator whose look is set by two visual state pairs on LayoutRoot: Visible or
 * Collapsed, and AnimationRunning or AnimationStopped. UpdateAnimationState chooses both from the
 * IsAnimationRunning flag and from a runtime service reached through ServicesLocator. It reruns on
 * first load and whenever either property changes.
 */
using SellaNex.ServicesLocator.Interfaces;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace SellaNex.Styles.Strato
{
  public partial class IFWStratoLoadingIndicator : UserControl, IIFWServicesClient
  {
    #region IsAnimationRunning
    public static readonly DependencyProperty IsAnimationRunningProperty = DependencyProperty.Register(
      "IsAnimationRunning", typeof(bool), typeof(IFWStratoLoadingIndicator),
      new FrameworkPropertyMetadata(false, OnIsAnimationRunningChanged));

    [Description("Gets or sets the IsAnimationRunning property. This dependency property indicates whether the animation is running or not."),
    Category("IFWStratoLoadingIndicator Properties")]
    public bool IsAnimationRunning 
    { 
      get { return (bool)GetValue(IsAnimationRunningProperty); }
      set { SetValue(IsAnimationRunningProperty, value); } 
    }

    private static void OnIsAnimationRunningChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      IFWStratoLoadingIndicator source = (IFWStratoLoadingIndicator)d;
      bool oldIsAnimationRunning = (bool)e.OldValue;
      bool newIsAnimationRunning = source.IsAnimationRunning;
      source.OnIsAnimationRunningChanged(oldIsAnimationRunning, newIsAnimationRunning);
    }

    /// <summary>
    /// Old and new values are ignored, and the whole state is recomputed with transitions.
    /// </summary>
    protected virtual void OnIsAnimationRunningChanged(bool oldIsAnimationRunning, bool newIsAnimationRunning)
    {
      UpdateAnimationState(true);
    }
    #endregion IsAnimationRunning

    #region ServicesLocator
    public static readonly DependencyProperty ServicesLocatorProperty = DependencyProperty.Register(
      "ServicesLocator", typeof(IIFWServicesLocator), typeof(IFWStratoLoadingIndicator),
      new FrameworkPropertyMetadata(null, OnServicesLocatorChanged));

    public IIFWServicesLocator ServicesLocator
    {
      get
      {
        return (IIFWServicesLocator)GetValue(ServicesLocatorProperty);
      }
      set
      {
        SetValue(ServicesLocatorProperty, value);
      }
    }

    private static void OnServicesLocatorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      IFWStratoLoadingIndicator source = (IFWStratoLoadingIndicator)d;
      var oldServicesLocator = (IIFWServicesLocator)e.OldValue;
      var newServicesLocator = source.ServicesLocator;

      source.OnServicesLocatorChanged(oldServicesLocator, newServicesLocator);
    }

    /// <summary>
    /// Replacing the locator can change whether the indicator should show at all, so both state
    /// pairs are recomputed.
    /// </summary>
    protected virtual void OnServicesLocatorChanged(IIFWServicesLocator oldServicesLocator, IIFWServicesLocator newServicesLocator)
    {
      UpdateAnimationState(true);
    }
    #endregion ServicesLocator

    #region Constructors

    public IFWStratoLoadingIndicator()
    {
      InitializeComponent();
      // Hit testing is turned off so the overlay does not take mouse input; clicks fall through to
      // the elements underneath.
      IsHitTestVisible = false;
      Loaded += OnLoaded;
    }

    #endregion Constructors

    private void OnLoaded(object sender, RoutedEventArgs e)
    {
      Loaded -= OnLoaded;
      // The first update passes false, so the initial state appears at once without playing
      // transitions. Later changes through the callbacks animate.
      UpdateAnimationState(false);
    }

    /// <summary>
    /// GoToElementState is used because the states are defined on LayoutRoot itself, not in a
    /// control template. The Collapsed branch always pairs with AnimationStopped, so a hidden
    /// indicator is never left in the running state.
    /// </summary>
    protected void UpdateAnimationState(bool bUseTransitions)
    {
      if (HasToShowLoadingIndicator())
      {
        VisualStateManager.GoToElementState(LayoutRoot, "Visible", bUseTransitions);

        if (IsAnimationRunning)
        {
          VisualStateManager.GoToElementState(LayoutRoot, "AnimationRunning", bUseTransitions);
        }
        else
        {
          VisualStateManager.GoToElementState(LayoutRoot, "AnimationStopped", bUseTransitions);
        }
      }
      else
      {
        VisualStateManager.GoToElementState(LayoutRoot, "Collapsed", bUseTransitions);
        VisualStateManager.GoToElementState(LayoutRoot, "AnimationStopped", bUseTransitions);
      }
    }

    /// <summary>
    /// Shows by default. It returns true when there is no locator or no IIFWRuntimeService
    /// registered, and otherwise whatever the service's ShowLoadingIndicator says. For example, a
    /// locator whose service reports false hides the indicator and stops the animation even while
    /// IsAnimationRunning is true.
    /// </summary>
    protected bool HasToShowLoadingIndicator()
    {
      return ServicesLocator == null ||
             !ServicesLocator.HasServiceForInterface<IIFWRuntimeService>() ||
             ServicesLocator.Resolve<IIFWRuntimeService>().ShowLoadingIndicator;
    }
  }
}
