using System;
using System.Windows;

using SellaNex.MVVM.ViewModel;
using SellaNex.Composer.Extensibility.Services;
using SellaNex.Presentation.Common;

using Scene.Plugin.Composer.View;

namespace Scene.Plugin.Composer.Controls
{
  /// <summary>
  /// Class identical to VisualAdornerController, but with contains common ressources for visual feedback adornment
  /// and declare the specific adorner components associated with the visual feedback adornment.
  /// </summary>
  public class VisualFeedbackAdornerController: VisualAdornerController
  {
    #region properties

    #region VisualFeedback property

    /// <summary>
    /// Feedback view model shown by this adornment. Same-reference assignments are ignored, like
    /// the other properties.
    /// </summary>
    protected VisualFeedbackVM m_refVisualFeedback;
    public VisualFeedbackVM VisualFeedback {
      get {
        return m_refVisualFeedback; 
      }
      set {
        VisualFeedbackVM refOldValue = m_refVisualFeedback;
        if (ValidateVisualFeedbackChange(refOldValue, value)) {
          m_refVisualFeedback = value;
          HandleVisualFeedbackChanged(refOldValue, m_refVisualFeedback);

          NotifyPropertyChanged("VisualFeedback");
          RaiseVisualFeedbackChanged(refOldValue, m_refVisualFeedback);
        }
      }
    }

    public event IFWPropertyChangedEventHandler<VisualFeedbackVM> VisualFeedbackChanged;
    protected void RaiseVisualFeedbackChanged(VisualFeedbackVM refOldValue, VisualFeedbackVM refNewValue)
    {
      if (VisualFeedbackChanged != null)
      {
        VisualFeedbackChanged(this, new IFWPropertyChangedEventArgs<VisualFeedbackVM>(refOldValue, refNewValue));
      }
    }

    protected virtual bool ValidateVisualFeedbackChange(VisualFeedbackVM refOldValue, VisualFeedbackVM refRequestedValue)
    {
      bool bValidationResult = true;
      if (refOldValue == refRequestedValue)
      {
        bValidationResult = false;
      }
      return bValidationResult;
    }
    #endregion

    #region common visual feedback styles
    /// <summary>
    /// Common style for default visual feedback adornment
    /// </summary>
    public static Style s_refDefaultFeedbackStyle;
    /// <summary>
    /// Common style for animation visual feedback adornment
    /// </summary>
    public static Style s_refAnimationTargetFeedbackStyle;
    /// <summary>
    /// Common style for dd visual feedback adornment
    /// </summary>
    public static Style s_refDragAndDropTargetFeedbackStyle;
    /// <summary>
    /// Common style for dd guidance use to display positionning hints.
    /// </summary>
    public static Style s_refDragAndDropGuidanceStyle;
    #endregion

    #region visual feedback property
    /// <summary>
    /// Anchor and part descriptions for the feedback adornment. The base class never assigns them,
    /// so they remain null unless set elsewhere.
    /// </summary>
    protected AdornerAnchorPosition m_refTopLeftAnchorPositionDescription;
    protected AdornerAnchorPosition m_refTopRightAnchorPositionDescription;
    protected AdornerAnchorPosition m_refBottomLeftAnchorPositionDescription;
    protected AdornerAnchorPosition m_refBottomRightAnchorPositionDescription;
    protected AdornerAnchorPosition m_refCenterAnchorPositionDescription;

    protected ZoneDescription m_refZoneDescription;
    protected ThumbDescription m_refCaptionDescription;
    #endregion

    #endregion

    #region Contructor
    /// <summary>
    /// Initialize common styles
    /// </summary>
    static VisualFeedbackAdornerController() {

      // Runs once per AppDomain before first use of the type. A missing resource makes
      // LoadComponent throw, which surfaces as a TypeInitializationException on every later access
      // to the type.
      ResourceDictionary visualFeedbackAnchors = Application.LoadComponent(new System.Uri("/Scene.Plugin.Composer;component/Resources/Dictionaries/RD_VisualFeedbacksControl.xaml", UriKind.RelativeOrAbsolute)) as ResourceDictionary;

      // A non-dictionary root yields null through `as`. All four styles then stay null rather than
      // failing.
      if (visualFeedbackAnchors != null)
      {
        // Each key is looked up separately. An absent or non-Style entry leaves only that field
        // null.
        s_refDefaultFeedbackStyle = visualFeedbackAnchors["Default_VisualFeedBackControl_Style"] as Style;
        s_refAnimationTargetFeedbackStyle = visualFeedbackAnchors["Animation_VisualFeedBackControl_Style"] as Style;
        s_refDragAndDropTargetFeedbackStyle = visualFeedbackAnchors["DragAndDrop_VisualFeedBackControl_Style"] as Style;
        s_refDragAndDropGuidanceStyle = visualFeedbackAnchors["DragAndDrop_Guidance_Add_Style"] as Style;
      }
    }
    #endregion

    #region handlers

    /// <summary>
    /// Empty hook for derived controllers. It runs before the change notifications are raised.
    /// </summary>
    protected virtual void HandleVisualFeedbackChanged(VisualFeedbackVM refOldValue, VisualFeedbackVM refNewValue) {}
    #endregion

    #region Methods
    /// <summary>
    /// method used to update the adorner by it's controller.
    /// </summary>
    /// <param name="refHost">Adorner host canvas</param>
    /// <param name="nItemDepth">depth of component on adorner host canvas</param>
    /// <param name="refTransformProvider">Allow access to transformations for calculation of anchor position</param>
    public override void UpdateComponents(AdornersCanvas refHost,int nItemDepth, ITransformProvider refTransformProvider)
    {
      base.UpdateComponents(refHost, nItemDepth, refTransformProvider);
    }
    /// <summary>
    /// Dispose the VisualFeedbackAdornerController and its ressources (components).
    /// </summary>
    public override void Dispose()
    {
      base.Dispose();
    }
    #endregion
  }
}
