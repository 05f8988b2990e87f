using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using System;
using SellaNex.Maths;

namespace SellaNex.Common
{
    /// <summary>
    /// IFWAnnotationConfiguration class.
    /// </summary>
    public class IFWAnnotationConfiguration : IFWTreeViewModel
    {
        #region public static variables
        /// <summary>
        /// Drawing label.
        /// </summary>
        public static string DRAWING_LABEL = "DRAWING MODE";
        /// <summary>
        /// "Erase All" label.
        /// </summary>
        public static string ERASE_ALL_LABEL = "Erase all";

        /// <summary>
        /// GlobalConfiguration.
        /// </summary>
        public static readonly IFWGloabalAnnotationInfoConfiguration GlobalConfiguration = new IFWGloabalAnnotationInfoConfiguration();

        /// <summary>
        /// EraseAllRequestedTreeEvent.
        /// </summary>
        public static IFWTreeEvent EraseAllRequestedTreeEvent = new IFWTreeEvent("EraseAllRequested", IFWRoutingMode.Bubbling);
        #endregion public static variables

        #region protected variables

        /// <summary>
        /// LastSelectedStrokeIndex.
        /// </summary>
        protected int m_nLastSelectedStrokeIndex = -1;

        /// <summary>
        /// LastSelectedStrokeColorIndex.
        /// </summary>
        protected int m_nLastSelectedStrokeColorIndex = -1;

        /// <summary>
        /// The last active mode.
        /// </summary>
        protected IFWInkEditingMode m_refLastActiveEditingMode = IFWInkEditingMode.Ink;

        /// <summary>
        /// The 'm_refStrokeWidth'.
        /// </summary>
        protected double m_refStrokeWidth = 1.0;

        /// <summary>
        /// The 'm_refStrokeHeight'.
        /// </summary>
        protected double m_refStrokeHeight = 1.0;

        /// <summary>
        /// The 'm_refStrokeOpacity'.
        /// </summary>
        protected double m_refStrokeOpacity = 1.0;

        /// <summary>
        /// The 'm_bDontChangeEditingMode'.
        /// </summary>
        protected bool m_bDontChangeEditingMode = false;

        /// <summary>
        /// The 'm_refScaleStrokeWhenResize'.
        /// </summary>
        protected bool m_refScaleStrokeWhenResize = false;

        /// <summary>
        /// The 'm_refStrokeColor'.
        /// </summary>
        protected IFWColor m_refStrokeColor = new IFWColor("#FF000000");

        /// <summary>
        /// The 'm_refEditingMode'.
        /// </summary>
        protected IFWInkEditingMode m_refEditingMode = IFWInkEditingMode.Ink;

        /// <summary>
        /// The 'm_refIsToolActivated'.
        /// </summary>
        protected bool m_refIsToolActivated = false;

        /// <summary>
        /// The 'm_refShowAnnotations'.
        /// </summary>
        protected bool m_refShowAnnotations = true;

        /// <summary>
        /// The 'm_refShowDrawingGrid'.
        /// </summary>
        protected bool m_refShowDrawingGrid = false;

        /// <summary>
        /// The 'm_refShowDrawingLabel'.
        /// </summary>
        protected bool m_refShowDrawingLabel = true;

        /// <summary>
        /// The 'm_refDrawingLabel'.
        /// </summary>
        protected string m_refDrawingLabel = DRAWING_LABEL;

        /// <summary>
        /// The 'm_refEraseAllLabel'.
        /// </summary>
        protected string m_refEraseAllLabel = ERASE_ALL_LABEL;

        /// <summary>
        /// The 'm_refAvailableColors'.
        /// </summary>
        protected IFWColorCollection m_refAvailableColors = null;

        /// <summary>
        /// The 'm_refAvailableStrokes'.
        /// </summary>
        protected IFWStrokeInfoCollection m_refAvailableStrokes = null;

        /// <summary>
        /// The 'm_refSelectedStrokeIndex'.
        /// </summary>
        protected int m_refSelectedStrokeIndex = -1;

        /// <summary>
        /// The 'm_refSelectedStrokeColorIndex'.
        /// </summary>
        protected int m_refSelectedStrokeColorIndex = -1;

        /// <summary>
        /// The 'm_refIsInSnapshotMode'.
        /// </summary>
        protected bool m_refIsInSnapshotMode = false;

        /// <summary>
        /// The 'm_refIsSnapshotEnabled'.
        /// </summary>
        protected bool m_refIsSnapshotEnabled = true;

        /// <summary>
        /// The 'm_refVeilColor'.
        /// </summary>
        protected IFWColor m_refVeilColor = new IFWColor("#40FFFFFF");

        /// <summary>
        /// The 'm_refDrawingToolsIcon'.
        /// </summary>
        protected Uri m_refDrawingToolsIcon = null;

        /// <summary>
        /// The 'm_refDrawingToolsIconActivated'.
        /// </summary>
        protected Uri m_refDrawingToolsIconActivated = null;

        /// <summary>
        /// The 'm_refEraserIcon'.
        /// </summary>
        protected Uri m_refEraserIcon = null;
        /// <summary>
        /// The 'm_refEraserIconSelected'.
        /// </summary>
        protected Uri m_refEraserIconSelected = null;

        /// <summary>
        /// The 'm_refWipeIcon'.
        /// </summary>
        protected Uri m_refWipeIcon = null;

        /// <summary>
        /// The 'm_refTakeSnapshotIcon'.
        /// </summary>
        protected Uri m_refTakeSnapshotIcon = null;

        /// <summary>
        /// The 'm_bIgnoreGlobalConfiguration'.
        /// </summary>
        protected bool m_bIgnoreGlobalConfiguration = false;

        #endregion protected variables

        #region public properties
        /// <summary>
        /// Property accessor for the stroke width.
        /// </summary>
        public double StrokeWidth
        {
            get { return m_refStrokeWidth; }
            protected set
            {
                double refOldValue = m_refStrokeWidth;
                // The setter order is: validate, store, run the subclass hook, then notify
                // bindings, then raise the typed event. Handlers therefore see the stored value. A
                // hook that changes other properties notifies for those before this property's own
                // notification.
                if (ValidateStrokeWidthChange(refOldValue, value) == true)
                {
                    m_refStrokeWidth = value;
                    HandleStrokeWidthChanged(refOldValue, m_refStrokeWidth);
                    NotifyPropertyChanged("StrokeWidth");
                    RaiseStrokeWidthChanged(refOldValue, m_refStrokeWidth);
                }
            }
        }

        /// <summary>
        /// The 'StrokeWidthChanged'.
        /// </summary>
        public event IFWPropertyChangedEventHandler<double> StrokeWidthChanged;
        /// <summary>
        /// Raises the 'IFWPropertyChangedEventHandler'.
        /// </summary>
        /// <param name="refOldValue">Ref old value.</param>
        /// <param name="refNewValue">Ref new value.</param>
        protected void RaiseStrokeWidthChanged(double refOldValue, double refNewValue)
        {
            if (StrokeWidthChanged != null)
            {
                StrokeWidthChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
            }
        }
        /// <summary>
        /// Validates 'StrokeWidth' change.
        /// </summary>
        /// <returns><c>true</c>, if 'StrokeWidth' change was validated, <c>false</c> otherwise.</returns>
        /// <param name="refOldValue">Ref old value.</param>
        /// <param name="refRequestedValue">Ref requested value.</param>
        protected virtual bool ValidateStrokeWidthChange(double refOldValue, double refRequestedValue)
        {
            // The comparison uses IFWMathHelper.Equal instead of ==, so a change that the helper
            // judges equal is ignored and raises nothing.
            return !IFWMathHelper.Equal(refOldValue, refRequestedValue);
        }
        /// <summary>
        /// Handles 'StrokeWidth' change.
        /// </summary>
        /// <param name="refOldValue">Ref old value.</param>
        /// <param name="refNewValue">Ref new value.</param>
        protected virtual void HandleStrokeWidthChanged(double refOldValue, double refNewValue)
        {
        }

        /// <summary>
        /// Property accessor for the stroke height.
        /// </summary>
        public double StrokeHeight
        {
            get { return m_refStrokeHeight; }
            protected set
            {
                double refOldValue = m_refStrokeHeight;
                if (ValidateStrokeHeightChange(refOldValue, value) == true)
                {
                    m_refStrokeHeight = value;
                    HandleStrokeHeightChanged(refOldValue, m_refStrokeHeight);
                    NotifyPropertyChanged("StrokeHeight");
                    RaiseStrokeHeightChanged(refOldValue, m_refStrokeHeight);
                }
            }
        }

        /// <summary>
        /// The 'StrokeHeightChanged'.
        /// </summary>
        public event IFWPropertyChangedEventHandler<double> StrokeHeightChanged;
        /// <summary>
        /// Raises the 'IFWPropertyChangedEventHandler'.
        /// </summary>
        /// <param name="refOldValue">Ref old value.</param>
        /// <param name="refNewValue">Ref new value.</param>
        protected void RaiseStrokeHeightChanged(double refOldValue, double refNewValue)
        {
            if (StrokeHeightChanged != null)
            {
                StrokeHeightChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
            }
        }
        /// <summary>
        /// Validates 'StrokeHeight' change.
        /// </summary>
        /// <returns><c>true</c>, if 'StrokeHeight' change was validated, <c>false</c> otherwise.</returns>
        /// <param name="refOldValue">Ref old value.</param>
        /// <param name="refRequestedValue">Ref requested value.</param>
        protected virtual bool ValidateStrokeHeightChange(double refOldValue, double refRequestedValue)
        {
            return !IFWMathHelper.Equal(refOldValue, refRequestedValue);
        }
        /// <summary>
        /// Handles 'StrokeHeight' change.
        /// </summary>
        /// <param name="refOldValue">Ref old value.</param>
        /// <param name="refNewValue">Ref new value.</param>
        protected virtual void HandleStrokeHeightChanged(double refOldValue, double refNewValue)
        {
        }

        /// <summary>
        /// Property accessor for the stroke opacity.
        /// </summary>
        public double StrokeOpacity
        {
            get { return m_refStrokeOpacity; }
            protected set
            {
                double refOldValue = m_refStrokeOpacity;
                if (ValidateStrokeOpacityChange(refOldValue, value) == true)
                {
                    m_refStrokeOpacity = value;
                    HandleStrokeOpacityChanged(refOldValue, m_refStrokeOpacity);
                    NotifyPropertyChanged("StrokeOpacity");
                    RaiseStrokeOpacityChanged(refOldValue, m_refStrokeOpacity);
                }
            }
        }

        /// <summary>
        /// The 'StrokeOpacityChanged'.
        /// </summary>
        public event IFWPropertyChangedEventHandler<double> StrokeOpacityChanged;
        /// <summary>
        /// Raises the 'IFWPropertyChangedEventHandler'.
        /// </summary>
        /// <param name="refOldValue">Ref old value.</param>
        /// <param name="refNewValue">Ref new value.</param>
        protected void RaiseStrokeOpacityChanged(double refOldValue, double refNewValue)
        {
            if (StrokeOpacityChanged != null)
            {
                StrokeOpacityChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
            }
        }
        /// <summary>
        /// Validates 'StrokeOpacity' change.
        /// </summary>
        /// <returns><c>true</c>, if 'StrokeOpacity' change was validated, <c>false</c> otherwise.</returns>
        /// <param name="refOldValue">Ref old value.</param>
        /// <param name="refRequestedValue">Ref requested value.</param>
        protected virtual bool ValidateStrokeOpacityChange(double refOldValue, double refRequestedValue)
        {
            return !IFWMathHelper.Equal(refOldValue, refRequestedValue);
        }
        /// <summary>
        /// Handles 'StrokeOpacity' change.
        /// </summary>
        /// <param name="refOldValue">Ref old value.</param>
        /// <param name="refNewValue">Ref new value.</param>
        protected virtual void HandleStrokeOpacityChanged(double refOldValue, double refNewValue)
        {
        }

        /// <summary>
        /// Property accessor for the 'ScaleStrokeWhenResize'.
        /// </summary>
        public bool ScaleStrokeWhenResize
        {
            get { return m_refScaleStrokeWhenResize; }
            protected set
            {
                bool refOldValue = m_refScaleStrokeWhenResize;
                if (ValidateScaleStrokeWhenResizeChange(refOldValue, value) == true)
                {
                    m_refScaleStrokeWhenResize = value;
                    HandleScaleStrokeWhenResizeChanged(refOldValue, m_refScaleStrokeWhenResize);
                    NotifyPropertyChanged("ScaleStrokeWhenResize");
                    RaiseScaleStrokeWhenResizeChanged(refOldValue, m_refScaleStrokeWhenResize);
                }
            }
        }

        /// <summary>
        /// The 'ScaleStrokeWhenResizeChanged'.
        /// </summary>
        public event IFWPropertyChangedEventHandler<bool> ScaleStrokeWhenResizeChanged;
        /// <summary>
        /// Raises the 'IFWPropertyChangedEventHandler'.
        /// </summary>
        /// <param name="refOldValue">Ref old value.</param>
        /// <param name="refNewValue">Ref new value.</param>
        protected void RaiseScaleStrokeWhenResizeChanged(bool refOldValue, bool refNewValue)
        {
            if (ScaleStrokeWhenResizeChanged != null)
            {
                ScaleStrokeWhenResizeChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }
        /// <summary>
        /// Validates 'ScaleStrokeWhenResize' change.
        /// </summary>
        /// <returns><c>true</c>, if 'ScaleStrokeWhenResize' change was validated, <c>false</c> otherwise.</returns>
        /// <param name="refOldValue">Ref old value.</param>
        /// <param name="refRequestedValue">Ref requested value.</param>
        protected virtual bool ValidateScaleStrokeWhenResizeChange(bool refOldValue, bool refRequestedValue)
        {
            return (refOldValue != refRequestedValue);
        }
        /// <summary>
        /// Handles 'ScaleStrokeWhenResize' change.
        /// </summary>
        /// <param name="refOldValue">Ref old value.</param>
        /// <param name="refNewValue">Ref new value.</param>
        protected virtual void HandleScaleStrokeWhenResizeChanged(bool refOldValue, bool refNewValue)
        {
        }

        /// <summary>
        /// Property accessor for the stroke color.
        /// </summary>
        public IFWColor StrokeColor
        {
            get { return m_refStrokeColor; }
            protected set
            {
                IFWColor refOldValue = m_refStrokeColor;
                if (ValidateStrokeColorChange(refOldValue, value) == true)
                {
                    m_refStrokeColor = value;
                    HandleStrokeColorChanged(refOldValue, m_refStrokeColor);
                    NotifyPropertyChanged("StrokeColor");
                    RaiseStrokeColorChanged(refOldValue, m_refStrokeColor);
                }
            }
        }

        /// <summary>
        /// The 'StrokeColorChanged'.
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWColor> StrokeColorChanged;
        /// <summary>
        /// Raises the 'IFWPropertyChangedEventHandler'.
        /// </summary>
        /// <param name="refOldValue">Ref old value.</param>
        /// <param name="refNewValue">Ref new value.</param>
        protected void RaiseStrokeColorChanged(IFWColor refOldValue, IFWColor refNewValue)
        {
            if (StrokeColorChanged != null)
            {
                StrokeColorChanged(this, new IFWPropertyChangedEventArgs<IFWColor>(refOldValue, refNewValue));
            }
        }
        /// <summary>
        /// Validates 'StrokeColor' change.
        /// </summary>
        /// <returns><c>true</c>, if 'StrokeColor' change was validated, <c>false</c> otherwise.</returns>
        /// <param name="refOldValue">Ref old value.</param>
        /// <param name="refRequestedValue">Ref requested value.</param>
        protected virtual bool ValidateStrokeColorChange(IFWColor refOldValue, IFWColor refRequestedValue)
        {
            // For IFWColor this compares with the type's != operator. A new instance with the same
            // channels may still count as a change; that depends on how IFWColor defines !=.
            return (refOldValue != refRequestedValue);
        }
        /// <summary>
        /// Handles 'StrokeColor' change.
        /// </summary>
        /// <param name="refOldValue">Ref old value.</param>
        /// <param name="refNewValue">Ref new value.</param>
        protected virtual void HandleStrokeColorChanged(IFWColor refOldValue, IFWColor refNewValue)
        {
        }

        /// <summary>
        /// Property accessor for the editing mode.
        /// </summary>
        public IFWInkEditingMode EditingMode
        {
            get { return m_refEditingMode; }
            set
            {
                IFWInkEditingMode refOldValue = m_refEditingMode;
                if (ValidateEditingModeChange(refOldValue, value) == true)
                {
                    m_refEditingMode = value;
                    HandleEditingModeChanged(refOldValue, m_refEditingMode);
                    NotifyPropertyChanged("EditingMode");
                    RaiseEditingModeChanged(refOldValue, m_refEditingMode);
                }
            }
        }

        /// <summary>
        /// The 'EditingModeChanged'.
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWInkEditingMode> EditingModeChanged;
        /// <summary>
        /// Raises the 'IFWPropertyChangedEventHandler'.
        /// </summary>
        /// <param name="refOldValue">Ref old value.</param>
        /// <param name="refNewValue">Ref new value.</param>
        protected void RaiseEditingModeChanged(IFWInkEditingMode refOldValue, IFWInkEditingMode refNewValue)
        {
            if (EditingModeChanged != null)
            {
                EditingModeChanged(this, new IFWPropertyChangedEventArgs<IFWInkEditingMode>(refOldValue, refNewValue));
            }
        }
        /// <summary>
        /// Validates 'EditingMode' change.
        /// </summary>
        /// <returns><c>true</c>, if 'EditingMode' change was validated, <c>false</c> otherwise.</returns>
        /// <param name="refOldValue">Ref old value.</param>
        /// <param name="refRequestedValue">Ref requested value.</param>
        protected virtual bool ValidateEditingModeChange(IFWInkEditingMode refOldValue, IFWInkEditingMode refRequestedValue)
        {
            return (refOldValue != refRequestedValue);
        }
        /// <summary>
        /// Handles 'EditingMode' change.
        /// </summary>
        /// <param name="refOldValue">Ref old value.</param>
        /// <param name="refNewValue">Ref new value.</param>
        protected virtual void HandleEditingModeChanged(IFWInkEditingMode refOldValue, IFWInkEditingMode refNewValue)
        {
            // None is never stored as the last active mode. Reactivating the tool therefore
            // returns to Ink or an erase mode, never to None.
            if (refNewValue != IFWInkEditingMode.None)
            {
                m_refLastActiveEditingMode = refNewValue;
            }

            switch (refNewValue)
            {
                case IFWInkEditingMode.Ink:
                    // On entering Ink with neither a pen nor a colour selected, the first pen and
                    // first colour are chosen so that Ink always has a pen to draw with. If only
                    // one of the two is -1, this step is skipped.
                    if ((SelectedStrokeColorIndex == -1) && (SelectedStrokeIndex == -1))
                    {
                        SelectPenAndColorByDefault();
                    }
                    break;
                case IFWInkEditingMode.None:
                    // Leaving all editing forgets the remembered pen and colour. A later pick of
                    // one of them then does not bring back the other from before deactivation.
                    m_nLastSelectedStrokeIndex = -1;
                    m_nLastSelectedStrokeColorIndex = -1;
                    break;
                case IFWInkEditingMode.EraseByPoint:
                case IFWInkEditingMode.EraseByStroke:
                    // Raise the guard before clearing the selections. Each index change runs
                    // UpdateStrokeProperties, which would otherwise set EditingMode back to Ink
                    // inside this same change. The flag is reset afterwards, so any later
                    // selection switches to Ink again.
                    m_bDontChangeEditingMode = true;

                    SelectedStrokeIndex = -1;
                    SelectedStrokeColorIndex = -1;

                    m_bDontChangeEditingMode = false;
                    break;
            }
        }

        /// <summary>
        /// Property accessor for the 'IsToolActivated'.
        /// </summary>
        public bool IsToolActivated
        {
            get { return m_refIsToolActivated; }
            set
            {
                bool refOldValue = m_refIsToolActivated;
                if (ValidateIsToolActivatedChange(refOldValue, value) == true)
                {
                    m_refIsToolActivated = value;
                    HandleIsToolActivatedChanged(refOldValue, m_refIsToolActivated);
                    NotifyPropertyChanged("IsToolActivated");
                    RaiseIsToolActivatedChanged(refOldValue, m_refIsToolActivated);
                }
            }
        }

        /// <summary>
        /// The 'IsToolActivatedChanged'.
        /// </summary>
        public event IFWPropertyChangedEventHandler<bool> IsToolActivatedChanged;
        /// <summary>
        /// Raises the 'IFWPropertyChangedEventHandler'.
        /// </summary>
        /// <param name="refOldValue">Ref old value.</param>
        /// <param name="refNewValue">Ref new value.</param>
        protected void RaiseIsToolActivatedChanged(bool refOldValue, bool refNewValue)
        {
            if (IsToolActivatedChanged != null)
            {
                IsToolActivatedChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }
        /// <summary>
        /// Validates 'IsToolActivated' change.
        /// </summary>
        /// <returns><c>true</c>, if 'IsToolActivated' change was validated, <c>false</c> otherwise.</returns>
        /// <param name="refOldValue">Ref old value.</param>
        /// <param name="refRequestedValue">Ref requested value.</param>
        protected virtual bool ValidateIsToolActivatedChange(bool refOldValue, bool refRequestedValue)
        {
            return (refOldValue != refRequestedValue);
        }
        /// <summary>
        /// Handles 'IsToolActivated' change.
        /// </summary>
        /// <param name="refOldValue">Ref old value.</param>
        /// <param name="refNewValue">Ref new value.</param>
        protected virtual void HandleIsToolActivatedChanged(bool refOldValue, bool refNewValue)
        {
            // Turning the tool on restores the last non-None mode, and turning it off sets None.
            // The mode is kept in m_refLastActiveEditingMode, so toggling preserves erase or ink.
            EditingMode = (refNewValue == true ? m_refLastActiveEditingMode : IFWInkEditingMode.None);
        }

        /// <summary>
        /// Property accessor for the 'ShowAnnotations'.
        /// </summary>
        public bool ShowAnnotations
        {
            get { return m_refShowAnnotations; }
            set
            {
                bool refOldValue = m_refShowAnnotations;
                if (ValidateShowAnnotationsChange(refOldValue, value) == true)
                {
                    m_refShowAnnotations = value;
                    HandleShowAnnotationsChanged(refOldValue, m_refShowAnnotations);
                    NotifyPropertyChanged("ShowAnnotations");
                    RaiseShowAnnotationsChanged(refOldValue, m_refShowAnnotations);
                }
            }
        }

        /// <summary>
        /// The 'ShowAnnotationsChanged'.
        /// </summary>
        public event IFWPropertyChangedEventHandler<bool> ShowAnnotationsChanged;
        /// <summary>
        /// Raises the 'IFWPropertyChangedEventHandler'.
        /// </summary>
        /// <param name="refOldValue">Ref old value.</param>
        /// <param name="refNewValue">Ref new value.</param>
        protected void RaiseShowAnnotationsChanged(bool refOldValue, bool refNewValue)
        {
            if (ShowAnnotationsChanged != null)
            {
                ShowAnnotationsChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }
        /// <summary>
        /// Validates 'ShowAnnotations' change.
        /// </summary>
        /// <returns><c>true</c>, if 'ShowAnnotations' change was validated, <c>false</c> otherwise.</returns>
        /// <param name="refOldValue">Ref old value.</param>
        /// <param name="refRequestedValue">Ref requested value.</param>
        protected virtual bool ValidateShowAnnotationsChange(bool refOldValue, bool refRequestedValue)
        {
            return (refOldValue != refRequestedValue);
        }
        /// <summary>
        /// Handles 'ShowAnnotations' change.
        /// </summary>
        /// <param name="refOldValue">Ref old value.</param>
        /// <param name="refNewValue">Ref new value.</param>
        protected virtual void HandleShowAnnotationsChanged(bool refOldValue, bool refNewValue)
        {
        }

        /// <summary>
        /// Property accessor for the 'ShowDrawingGrid'.
        /// </summary>
        public bool ShowDrawingGrid
        {
            get { return m_refShowDrawingGrid; }
            set
            {
                bool refOldValue = m_refShowDrawingGrid;
                if (ValidateShowDrawingGridChange(refOldValue, value) == true)
                {
                    m_refShowDrawingGrid = value;
                    HandleShowDrawingGridChanged(refOldValue, m_refShowDrawingGrid);
                    NotifyPropertyChanged("ShowDrawingGrid");
                    RaiseShowDrawingGridChanged(refOldValue, m_refShowDrawingGrid);
                }
            }
        }

        /// <summary>
        /// The 'ShowDrawingGridChanged'.
        /// </summary>
        public event IFWPropertyChangedEventHandler<bool> ShowDrawingGridChanged;
        /// <summary>
        /// Raises the 'IFWPropertyChangedEventHandler'.
        /// </summary>
        /// <param name="refOldValue">Ref old value.</param>
        /// <param name="refNewValue">Ref new value.</param>
        protected void RaiseShowDrawingGridChanged(bool refOldValue, bool refNewValue)
        {
            if (ShowDrawingGridChanged != null)
            {
                ShowDrawingGridChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }
        /// <summary>
        /// Validates 'ShowDrawingGrid' change.
        /// </summary>
        /// <returns><c>true</c>, if 'ShowDrawingGrid' change was validated, <c>false</c> otherwise.</returns>
        /// <param name="refOldValue">Ref old value.</param>
        /// <param name="refRequestedValue">Ref requested value.</param>
        protected virtual bool ValidateShowDrawingGridChange(bool refOldValue, bool refRequestedValue)
        {
            return (refOldValue != refRequestedValue);
        }
        /// <summary>
        /// Handles 'ShowDrawingGrid' change.
        /// </summary>
        /// <param name="refOldValue">Ref old value.</param>
        /// <param name="refNewValue">Ref new value.</param>
        protected virtual void HandleShowDrawingGridChanged(bool refOldValue, bool refNewValue)
        {
        }

        /// <summary>
        /// Property accessor for the 'ShowDrawingLabel'.
        /// </summary>
        public bool ShowDrawingLabel
        {
            get
            {
                return m_refShowDrawingLabel;
            }
            set
            {
                bool refOldValue = m_refShowDrawingLabel;
                if (ValidateShowDrawingLabelChange(refOldValue, value) == true)
                {
                    m_refShowDrawingLabel = value;
                    HandleShowDrawingLabelChanged(refOldValue, m_refShowDrawingLabel);
                    NotifyPropertyChanged("ShowDrawingLabel");
                    RaiseShowDrawingLabelChanged(refOldValue, m_refShowDrawingLabel);
                }
            }
        }

        /// <summary>
        /// The 'ShowDrawingLabelChanged'.
        /// </summary>
        public event IFWPropertyChangedEventHandler<bool> ShowDrawingLabelChanged;
        /// <summary>
        /// Raises the 'IFWPropertyChangedEventHandler'.
        /// </summary>
        /// <param name="refOldValue">Ref old value.</param>
        /// <param name="refNewValue">Ref new value.</param>
        protected void RaiseShowDrawingLabelChanged(bool refOldValue, bool refNewValue)
        {
            if (ShowDrawingLabelChanged != null)
            {
                ShowDrawingLabelChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }
        /// <summary>
        /// Validates 'ShowDrawingLabel' change.
        /// </summary>
        /// <returns><c>true</c>, if 'ShowDrawingLabel' change was validated, <c>false</c> otherwise.</returns>
        /// <param name="refOldValue">Ref old value.</param>
        /// <param name="refRequestedValue">Ref requested value.</param>
        protected virtual bool ValidateShowDrawingLabelChange(bool refOldValue, bool refRequestedValue)
        {
            return (refOldValue != refRequestedValue);
        }
        /// <summary>
        /// Handles 'ShowDrawingLabel' change.
        /// </summary>
        /// <param name="refOldValue">Ref old value.</param>
        /// <param name="refNewValue">Ref new value.</param>
        protected virtual void HandleShowDrawingLabelChanged(bool refOldValue, bool refNewValue)
        {
        }

        /// <summary>
        /// Property accessor for the 'DrawingLabel'.
        /// </summary>
        public string DrawingLabel
        {
            get
            {
                return m_refDrawingLabel;
            }
            set
            {
                string refOldValue = m_refDrawingLabel;
                if (ValidateDrawingLabelChange(refOldValue, value) == true)
                {
                    m_refDrawingLabel = value;
                    HandleDrawingLabelChanged(refOldValue, m_refDrawingLabel);
                    NotifyPropertyChanged("DrawingLabel");
                    RaiseDrawingLabelChanged(refOldValue, m_refDrawingLabel);
                }
            }
        }

        /// <summary>
        /// The 'DrawingLabelChanged'.
        /// </summary>
        public event IFWPropertyChangedEventHandler<string> DrawingLabelChanged;
        /// <summary>
        /// Raises the 'IFWPropertyChangedEventHandler'.
        /// </summary>
        /// <param name="refOldValue">Ref old value.</param>
        /// <param name="refNewValue">Ref new value.</param>
        protected void RaiseDrawingLabelChanged(string refOldValue, string refNewValue)
        {
            if (DrawingLabelChanged != null)
            {
                DrawingLabelChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
            }
        }
        /// <summary>
        /// Validates 'DrawingLabel' change.
        /// </summary>
        /// <returns><c>true</c>, if 'DrawingLabel' change was validated, <c>false</c> otherwise.</returns>
        /// <param name="refOldValue">Ref old value.</param>
        /// <param name="refRequestedValue">Ref requested value.</param>
        protected virtual bool ValidateDrawingLabelChange(string refOldValue, string refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }
        /// <summary>
        /// Handles 'DrawingLabel' change.
        /// </summary>
        /// <param name="refOldValue">Ref old value.</param>
        /// <param name="refNewValue">Ref new value.</param>
        protected virtual void HandleDrawingLabelChanged(string refOldValue, string refNewValue)
        {
        }

        /// <summary>
        /// Property accessor for the 'EraseAllLabel'.
        /// </summary>
        public string EraseAllLabel
        {
            get
            {
                return m_refEraseAllLabel;
            }
            set
            {
                string refOldValue = m_refEraseAllLabel;
                if (ValidateEraseAllLabelChange(refOldValue, value) == true)
                {
                    m_refEraseAllLabel = value;
                    HandleEraseAllLabelChanged(refOldValue, m_refEraseAllLabel);
                    NotifyPropertyChanged("EraseAllLabel");
                    RaiseEraseAllLabelChanged(refOldValue, m_refEraseAllLabel);
                }
            }
        }

        /// <summary>
        /// The 'EraseAllLabelChanged'.
        /// </summary>
        public event IFWPropertyChangedEventHandler<string> EraseAllLabelChanged;
        /// <summary>
        /// Raises the 'IFWPropertyChangedEventHandler'.
        /// </summary>
        /// <param name="refOldValue">Ref old value.</param>
        /// <param name="refNewValue">Ref new value.</param>
        protected void RaiseEraseAllLabelChanged(string refOldValue, string refNewValue)
        {
            if (EraseAllLabelChanged != null)
            {
                EraseAllLabelChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
            }
        }
        /// <summary>
        /// Validates 'EraseAllLabel' change.
        /// </summary>
        /// <returns><c>true</c>, if 'EraseAllLabel' change was validated, <c>false</c> otherwise.</returns>
        /// <param name="refOldValue">Ref old value.</param>
        /// <param name="refRequestedValue">Ref requested value.</param>
        protected virtual bool ValidateEraseAllLabelChange(string refOldValue, string refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }
        /// <summary>
        /// Handles 'EraseAllLabel' change.
        /// </summary>
        /// <param name="refOldValue">Ref old value.</param>
        /// <param name="refNewValue">Ref new value.</param>
        protected virtual void HandleEraseAllLabelChanged(string refOldValue, string refNewValue)
        {
        }

        /// <summary>
        /// Property accessor for the available colors.
        /// </summary>
        public IFWColorCollection AvailableColors
        {
            get { return m_refAvailableColors; }
            set
            {
                IFWColorCollection refOldValue = m_refAvailableColors;
                if (ValidateAvailableColorsChange(refOldValue, value) == true)
                {
                    m_refAvailableColors = value;
                    HandleAvailableColorsChanged(refOldValue, m_refAvailableColors);
                    NotifyPropertyChanged("AvailableColors");
                    RaiseAvailableColorsChanged(refOldValue, m_refAvailableColors);
                }
            }
        }

        /// <summary>
        /// The 'AvailableColorsChanged'.
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWColorCollection> AvailableColorsChanged;
        /// <summary>
        /// Raises the 'IFWPropertyChangedEventHandler'.
        /// </summary>
        /// <param name="refOldValue">Ref old value.</param>
        /// <param name="refNewValue">Ref new value.</param>
        protected void RaiseAvailableColorsChanged(IFWColorCollection refOldValue, IFWColorCollection refNewValue)
        {
            if (AvailableColorsChanged != null)
            {
                AvailableColorsChanged(this, new IFWPropertyChangedEventArgs<IFWColorCollection>(refOldValue, refNewValue));
            }
        }
        /// <summary>
        /// Validates 'AvailableColors' change.
        /// </summary>
        /// <returns><c>true</c>, if 'AvailableColors' change was validated, <c>false</c> otherwise.</returns>
        /// <param name="refOldValue">Ref old value.</param>
        /// <param name="refRequestedValue">Ref requested value.</param>
        protected virtual bool ValidateAvailableColorsChange(IFWColorCollection refOldValue, IFWColorCollection refRequestedValue)
        {
            return (refOldValue != refRequestedValue);
        }
        /// <summary>
        /// Handles 'AvailableColors' change.
        /// </summary>
        /// <param name="refOldValue">Ref old value.</param>
        /// <param name="refNewValue">Ref new value.</param>
        protected virtual void HandleAvailableColorsChanged(IFWColorCollection refOldValue, IFWColorCollection refNewValue)
        {
            // Reapplies the selected colour index to the new palette. An index beyond the new
            // count leaves StrokeColor as it was.
            UpdateStrokeProperties();
        }

        /// <summary>
        /// Property accessor for the available strokes.
        /// </summary>
        public IFWStrokeInfoCollection AvailableStrokes
        {
            get { return m_refAvailableStrokes; }
            set
            {
                IFWStrokeInfoCollection refOldValue = m_refAvailableStrokes;
                if (ValidateAvailableStrokesChange(refOldValue, value) == true)
                {
                    m_refAvailableStrokes = value;
                    HandleAvailableStrokesChanged(refOldValue, m_refAvailableStrokes);
                    NotifyPropertyChanged("AvailableStrokes");
                    RaiseAvailableStrokesChanged(refOldValue, m_refAvailableStrokes);
                }
            }
        }

        /// <summary>
        /// The 'AvailableStrokesChanged'.
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWStrokeInfoCollection> AvailableStrokesChanged;
        /// <summary>
        /// Raises the 'IFWPropertyChangedEventHandler'.
        /// </summary>
        /// <param name="refOldValue">Ref old value.</param>
        /// <param name="refNewValue">Ref new value.</param>
        protected void RaiseAvailableStrokesChanged(IFWStrokeInfoCollection refOldValue, IFWStrokeInfoCollection refNewValue)
        {
            if (AvailableStrokesChanged != null)
            {
                AvailableStrokesChanged(this, new IFWPropertyChangedEventArgs<IFWStrokeInfoCollection>(refOldValue, refNewValue));
            }
        }
        /// <summary>
        /// Validates 'AvailableStrokes' change.
        /// </summary>
        /// <returns><c>true</c>, if 'AvailableStrokes' change was validated, <c>false</c> otherwise.</returns>
        /// <param name="refOldValue">Ref old value.</param>
        /// <param name="refRequestedValue">Ref requested value.</param>
        protected virtual bool ValidateAvailableStrokesChange(IFWStrokeInfoCollection refOldValue, IFWStrokeInfoCollection refRequestedValue)
        {
            return (refOldValue != refRequestedValue);
        }
        /// <summary>
        /// Handles 'AvailableStrokes' change.
        /// </summary>
        /// <param name="refOldValue">Ref old value.</param>
        /// <param name="refNewValue">Ref new value.</param>
        protected virtual void HandleAvailableStrokesChanged(IFWStrokeInfoCollection refOldValue, IFWStrokeInfoCollection refNewValue)
        {
            // Icons are refreshed before the properties are rebuilt, so that views notified
            // afterwards see the new pen icons.
            UpdateStrokeIcons();
            UpdateStrokeProperties();
        }

        /// <summary>
        /// Property accessor for the selected stroke index.
        /// </summary>
        public int SelectedStrokeIndex
        {
            get { return m_refSelectedStrokeIndex; }
            set
            {
                int refOldValue = m_refSelectedStrokeIndex;
                if (ValidateSelectedStrokeIndexChange(refOldValue, value) == true)
                {
                    m_refSelectedStrokeIndex = value;
                    HandleSelectedStrokeIndexChanged(refOldValue, m_refSelectedStrokeIndex);
                    NotifyPropertyChanged("SelectedStrokeIndex");
                    RaiseSelectedStrokeIndexChanged(refOldValue, m_refSelectedStrokeIndex);
                }
            }
        }

        /// <summary>
        /// The 'SelectedStrokeIndexChanged'.
        /// </summary>
        public event IFWPropertyChangedEventHandler<int> SelectedStrokeIndexChanged;
        /// <summary>
        /// Raises the 'IFWPropertyChangedEventHandler'.
        /// </summary>
        /// <param name="refOldValue">Ref old value.</param>
        /// <param name="refNewValue">Ref new value.</param>
        protected void RaiseSelectedStrokeIndexChanged(int refOldValue, int refNewValue)
        {
            if (SelectedStrokeIndexChanged != null)
            {
                SelectedStrokeIndexChanged(this, new IFWPropertyChangedEventArgs<int>(refOldValue, refNewValue));
            }
        }
        /// <summary>
        /// Validates 'SelectedStrokeIndex' change.
        /// </summary>
        /// <returns><c>true</c>, if 'SelectedStrokeIndex' change was validated, <c>false</c> otherwise.</returns>
        /// <param name="refOldValue">Ref old value.</param>
        /// <param name="refRequestedValue">Ref requested value.</param>
        protected virtual bool ValidateSelectedStrokeIndexChange(int refOldValue, int refRequestedValue)
        {
            // The index is not checked against the collection count. An out-of-range value is
            // stored and then ignored by UpdateStrokeProperties.
            return (refOldValue != refRequestedValue);
        }
        /// <summary>
        /// Handles 'SelectedStrokeIndex' change.
        /// </summary>
        /// <param name="refOldValue">Ref old value.</param>
        /// <param name="refNewValue">Ref new value.</param>
        protected virtual void HandleSelectedStrokeIndexChanged(int refOldValue, int refNewValue)
        {
            // Remember the index being replaced. If a colour is picked later while no pen is
            // selected, HandleSelectedStrokeColorIndexChanged restores this pen. Clearing to -1
            // for an erase mode keeps the previous pen here, so it comes back on the next colour
            // pick.
            m_nLastSelectedStrokeIndex = refOldValue;

            // Pen and colour are selected as a pair. When a pen is picked and the colour was
            // cleared, the last colour is restored. Example: after erasing, the indices are -1/-1
            // and the remembered indices are 1/2. Picking pen 0 restores colour 2 before the
            // stroke properties are rebuilt.
            if ((refNewValue != -1) && (m_nLastSelectedStrokeColorIndex != -1) && (SelectedStrokeColorIndex == -1))
            {
                // This nested set runs HandleSelectedStrokeColorIndexChanged. Its own restore
                // check sees SelectedStrokeIndex already set, so the two handlers do not recurse
                // into each other.
                SelectedStrokeColorIndex = m_nLastSelectedStrokeColorIndex;
            }

            UpdateStrokeProperties();
        }

        /// <summary>
        /// Property accessor for the selected stroke color index.
        /// </summary>
        public int SelectedStrokeColorIndex
        {
            get { return m_refSelectedStrokeColorIndex; }
            set
            {
                int refOldValue = m_refSelectedStrokeColorIndex;
                if (ValidateSelectedStrokeColorIndexChange(refOldValue, value) == true)
                {
                    m_refSelectedStrokeColorIndex = value;
                    HandleSelectedStrokeColorIndexChanged(refOldValue, m_refSelectedStrokeColorIndex);
                    NotifyPropertyChanged("SelectedStrokeColorIndex");
                    RaiseSelectedStrokeColorIndexChanged(refOldValue, m_refSelectedStrokeColorIndex);
                }
            }
        }

        /// <summary>
        /// The 'SelectedStrokeColorIndexChanged'.
        /// </summary>
        public event IFWPropertyChangedEventHandler<int> SelectedStrokeColorIndexChanged;
        /// <summary>
        /// Raises the 'IFWPropertyChangedEventHandler'.
        /// </summary>
        /// <param name="refOldValue">Ref old value.</param>
        /// <param name="refNewValue">Ref new value.</param>
        protected void RaiseSelectedStrokeColorIndexChanged(int refOldValue, int refNewValue)
        {
            if (SelectedStrokeColorIndexChanged != null)
            {
                SelectedStrokeColorIndexChanged(this, new IFWPropertyChangedEventArgs<int>(refOldValue, refNewValue));
            }
        }
        /// <summary>
        /// Validates 'SelectedStrokeColorIndex' change.
        /// </summary>
        /// <returns><c>true</c>, if 'SelectedStrokeColorIndex' change was validated, <c>false</c> otherwise.</returns>
        /// <param name="refOldValue">Ref old value.</param>
        /// <param name="refRequestedValue">Ref requested value.</param>
        protected virtual bool ValidateSelectedStrokeColorIndexChange(int refOldValue, int refRequestedValue)
        {
            return (refOldValue != refRequestedValue);
        }
        /// <summary>
        /// Handles 'SelectedStrokeColorIndex' change.
        /// </summary>
        /// <param name="refOldValue">Ref old value.</param>
        /// <param name="refNewValue">Ref new value.</param>
        protected virtual void HandleSelectedStrokeColorIndexChanged(int refOldValue, int refNewValue)
        {
            // This mirrors HandleSelectedStrokeIndexChanged. The replaced colour index is kept so
            // that picking a pen later while no colour is selected can bring this colour back.
            m_nLastSelectedStrokeColorIndex = refOldValue;

            // When a colour is picked and no pen is selected, the last pen is restored so that Ink
            // mode has a width and opacity to draw with.
            if ((refNewValue != -1) && (m_nLastSelectedStrokeIndex != -1) && (SelectedStrokeIndex == -1))
            {
                SelectedStrokeIndex = m_nLastSelectedStrokeIndex;
            }

            UpdateStrokeProperties();
        }

        /// <summary>
        /// Property accessor for the 'IsInSnapshotMode'.
        /// </summary>
        public bool IsInSnapshotMode
        {
            get { return m_refIsInSnapshotMode; }
            set
            {
                bool refOldValue = m_refIsInSnapshotMode;
                if (ValidateIsInSnapshotModeChange(refOldValue, value) == true)
                {
                    m_refIsInSnapshotMode = value;
                    HandleIsInSnapshotModeChanged(refOldValue, m_refIsInSnapshotMode);
                    NotifyPropertyChanged("IsInSnapshotMode");
                    RaiseIsInSnapshotModeChanged(refOldValue, m_refIsInSnapshotMode);
                }
            }
        }

        /// <summary>
        /// The 'IsInSnapshotModeChanged'.
        /// </summary>
        public event IFWPropertyChangedEventHandler<bool> IsInSnapshotModeChanged;
        /// <summary>
        /// Raises the 'IFWPropertyChangedEventHandler'.
        /// </summary>
        /// <param name="refOldValue">Ref old value.</param>
        /// <param name="refNewValue">Ref new value.</param>
        protected void RaiseIsInSnapshotModeChanged(bool refOldValue, bool refNewValue)
        {
            if (IsInSnapshotModeChanged != null)
            {
                IsInSnapshotModeChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }
        /// <summary>
        /// Validates 'IsInSnapshotMode' change.
        /// </summary>
        /// <returns><c>true</c>, if 'IsInSnapshotMode' change was validated, <c>false</c> otherwise.</returns>
        /// <param name="refOldValue">Ref old value.</param>
        /// <param name="refRequestedValue">Ref requested value.</param>
        protected virtual bool ValidateIsInSnapshotModeChange(bool refOldValue, bool refRequestedValue)
        {
            return (refOldValue != refRequestedValue);
        }
        /// <summary>
        /// Handles 'IsInSnapshotMode' change.
        /// </summary>
        /// <param name="refOldValue">Ref old value.</param>
        /// <param name="refNewValue">Ref new value.</param>
        protected virtual void HandleIsInSnapshotModeChanged(bool refOldValue, bool refNewValue)
        {
        }

        /// <summary>
        /// Property accessor for the 'IsSnapshotEnabled'.
        /// </summary>
        public bool IsSnapshotEnabled
        {
            get { return m_refIsSnapshotEnabled; }
            set
            {
                bool refOldValue = m_refIsSnapshotEnabled;
                if (ValidateIsSnapshotEnabledChange(refOldValue, value) == true)
                {
                    m_refIsSnapshotEnabled = value;
                    HandleIsSnapshotEnabledChanged(refOldValue, m_refIsSnapshotEnabled);
                    NotifyPropertyChanged("IsSnapshotEnabled");
                    RaiseIsSnapshotEnabledChanged(refOldValue, m_refIsSnapshotEnabled);
                }
            }
        }

        /// <summary>
        /// The 'IsSnapshotEnabledChanged'.
        /// </summary>
        public event IFWPropertyChangedEventHandler<bool> IsSnapshotEnabledChanged;
        /// <summary>
        /// Raises the 'IFWPropertyChangedEventHandler'.
        /// </summary>
        /// <param name="refOldValue">Ref old value.</param>
        /// <param name="refNewValue">Ref new value.</param>
        protected void RaiseIsSnapshotEnabledChanged(bool refOldValue, bool refNewValue)
        {
            if (IsSnapshotEnabledChanged != null)
            {
                IsSnapshotEnabledChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }
        /// <summary>
        /// Validates 'IsSnapshotEnabled' change.
        /// </summary>
        /// <returns><c>true</c>, if 'IsSnapshotEnabled' change was validated, <c>false</c> otherwise.</returns>
        /// <param name="refOldValue">Ref old value.</param>
        /// <param name="refRequestedValue">Ref requested value.</param>
        protected virtual bool ValidateIsSnapshotEnabledChange(bool refOldValue, bool refRequestedValue)
        {
            return (refOldValue != refRequestedValue);
        }
        /// <summary>
        /// Handles 'IsSnapshotEnabled' change.
        /// </summary>
        /// <param name="refOldValue">Ref old value.</param>
        /// <param name="refNewValue">Ref new value.</param>
        protected virtual void HandleIsSnapshotEnabledChanged(bool refOldValue, bool refNewValue)
        {
        }

        /// <summary>
        /// Property accessor for the 'VeilColor'.
        /// </summary>
        public IFWColor VeilColor
        {
            get { return m_refVeilColor; }
            set
            {
                IFWColor refOldValue = m_refVeilColor;
                if (ValidateVeilColorChange(refOldValue, value) == true)
                {
                    m_refVeilColor = value;
                    HandleVeilColorChanged(refOldValue, m_refVeilColor);
                    NotifyPropertyChanged("VeilColor");
                    RaiseVeilColorChanged(refOldValue, m_refVeilColor);
                }
            }
        }

        /// <summary>
        /// The 'VeilColorChanged'.
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWColor> VeilColorChanged;
        /// <summary>
        /// Raises the 'IFWPropertyChangedEventHandler'.
        /// </summary>
        /// <param name="refOldValue">Ref old value.</param>
        /// <param name="refNewValue">Ref new value.</param>
        protected void RaiseVeilColorChanged(IFWColor refOldValue, IFWColor refNewValue)
        {
            if (VeilColorChanged != null)
            {
                VeilColorChanged(this, new IFWPropertyChangedEventArgs<IFWColor>(refOldValue, refNewValue));
            }
        }
        /// <summary>
        /// Validates 'VeilColor' change.
        /// </summary>
        /// <returns><c>true</c>, if 'VeilColor' change was validated, <c>false</c> otherwise.</returns>
        /// <param name="refOldValue">Ref old value.</param>
        /// <param name="refRequestedValue">Ref requested value.</param>
        protected virtual bool ValidateVeilColorChange(IFWColor refOldValue, IFWColor refRequestedValue)
        {
            return (refOldValue != refRequestedValue);
        }
        /// <summary>
        /// Handles 'VeilColor' change.
        /// </summary>
        /// <param name="refOldValue">Ref old value.</param>
        /// <param name="refNewValue">Ref new value.</param>
        protected virtual void HandleVeilColorChanged(IFWColor refOldValue, IFWColor refNewValue)
        {
        }

        /// <summary>
        /// Property accessor for the 'DrawingToolsIcon'.
        /// </summary>
        public Uri DrawingToolsIcon
        {
            get { return m_refDrawingToolsIcon; }
            set
            {
                Uri refOldValue = m_refDrawingToolsIcon;
                if (ValidateDrawingToolsIconChange(refOldValue, value) == true)
                {
                    m_refDrawingToolsIcon = value;
                    HandleDrawingToolsIconChanged(refOldValue, m_refDrawingToolsIcon);
                    NotifyPropertyChanged("DrawingToolsIcon");
                    RaiseDrawingToolsIconChanged(refOldValue, m_refDrawingToolsIcon);
                }
            }
        }

        /// <summary>
        /// The 'DrawingToolsIconChanged'.
        /// </summary>
        public event IFWPropertyChangedEventHandler<Uri> DrawingToolsIconChanged;
        /// <summary>
        /// Raises the 'IFWPropertyChangedEventHandler'.
        /// </summary>
        /// <param name="refOldValue">Ref old value.</param>
        /// <param name="refNewValue">Ref new value.</param>
        protected void RaiseDrawingToolsIconChanged(Uri refOldValue, Uri refNewValue)
        {
            if (DrawingToolsIconChanged != null)
            {
                DrawingToolsIconChanged(this, new IFWPropertyChangedEventArgs<Uri>(refOldValue, refNewValue));
            }
        }
        /// <summary>
        /// Validates 'DrawingToolsIcon' change.
        /// </summary>
        /// <returns><c>true</c>, if 'DrawingToolsIcon' change was validated, <c>false</c> otherwise.</returns>
        /// <param name="refOldValue">Ref old value.</param>
        /// <param name="refRequestedValue">Ref requested value.</param>
        protected virtual bool ValidateDrawingToolsIconChange(Uri refOldValue, Uri refRequestedValue)
        {
            return (refOldValue != refRequestedValue);
        }
        /// <summary>
        /// Handles 'DrawingToolsIcon' change.
        /// </summary>
        /// <param name="refOldValue">Ref old value.</param>
        /// <param name="refNewValue">Ref new value.</param>
        protected virtual void HandleDrawingToolsIconChanged(Uri refOldValue, Uri refNewValue)
        {
        }

        /// <summary>
        /// Property accessor for the 'DrawingToolsIconActivated'.
        /// </summary>
        public Uri DrawingToolsIconActivated
        {
            get { return m_refDrawingToolsIconActivated; }
            set
            {
                Uri refOldValue = m_refDrawingToolsIconActivated;
                if (ValidateDrawingToolsIconActivatedChange(refOldValue, value) == true)
                {
                    m_refDrawingToolsIconActivated = value;
                    HandleDrawingToolsIconActivatedChanged(refOldValue, m_refDrawingToolsIconActivated);
                    NotifyPropertyChanged("DrawingToolsIconActivated");
                    RaiseDrawingToolsIconActivatedChanged(refOldValue, m_refDrawingToolsIconActivated);
                }
            }
        }

        /// <summary>
        /// The 'DrawingToolsIconActivatedChanged'.
        /// </summary>
        public event IFWPropertyChangedEventHandler<Uri> DrawingToolsIconActivatedChanged;
        /// <summary>
        /// Raises the 'IFWPropertyChangedEventHandler'.
        /// </summary>
        /// <param name="refOldValue">Ref old value.</param>
        /// <param name="refNewValue">Ref new value.</param>
        protected void RaiseDrawingToolsIconActivatedChanged(Uri refOldValue, Uri refNewValue)
        {
            if (DrawingToolsIconActivatedChanged != null)
            {
                DrawingToolsIconActivatedChanged(this, new IFWPropertyChangedEventArgs<Uri>(refOldValue, refNewValue));
            }
        }
        /// <summary>
        /// Validates 'DrawingToolsIconActivated' change.
        /// </summary>
        /// <returns><c>true</c>, if 'DrawingToolsIconActivated' change was validated, <c>false</c> otherwise.</returns>
        /// <param name="refOldValue">Ref old value.</param>
        /// <param name="refRequestedValue">Ref requested value.</param>
        protected virtual bool ValidateDrawingToolsIconActivatedChange(Uri refOldValue, Uri refRequestedValue)
        {
            return (refOldValue != refRequestedValue);
        }
        /// <summary>
        /// Handles 'DrawingToolsIconActivated' change.
        /// </summary>
        /// <param name="refOldValue">Ref old value.</param>
        /// <param name="refNewValue">Ref new value.</param>
        protected virtual void HandleDrawingToolsIconActivatedChanged(Uri refOldValue, Uri refNewValue)
        {
        }

        /// <summary>
        /// Property accessor for the 'EraserIcon'.
        /// </summary>
        public Uri EraserIcon
        {
            get
            {
                // Per-instance icons are used only when this instance ignores the global
                // configuration and an icon was actually assigned. Otherwise the shared global
                // icon is returned, so a value set on a globally bound instance is stored but
                // never read.
                if ((m_bIgnoreGlobalConfiguration == true) && (m_refEraserIcon != null))
                    return m_refEraserIcon;

                return GlobalConfiguration.EraserIcon;
            }
            set
            {
                // There is no validate, handle or raise step here. The event is sent even when the
                // value has not changed, and no typed Changed event exists for this property.
                m_refEraserIcon = value;
                NotifyPropertyChanged("EraserIcon");
            }
        }

        /// <summary>
        /// Property accessor for the 'EraserIconSelected'.
        /// </summary>
        public Uri EraserIconSelected
        {
            get
            {
                if ((m_bIgnoreGlobalConfiguration == true) && (m_refEraserIconSelected != null))
                    return m_refEraserIconSelected;

                return GlobalConfiguration.EraserIconSelected;
            }
            set
            {
                m_refEraserIconSelected = value;
                NotifyPropertyChanged("EraserIconSelected");
            }
        }

        /// <summary>
        /// Property accessor for the 'WipeIcon'.
        /// </summary>
        public Uri WipeIcon
        {
            get
            {
                if ((m_bIgnoreGlobalConfiguration == true) && (m_refWipeIcon != null))
                    return m_refWipeIcon;

                return GlobalConfiguration.WipeIcon;
            }
            set
            {
                m_refWipeIcon = value;
                NotifyPropertyChanged("WipeIcon");
            }
        }

        /// <summary>
        /// Property accessor for the 'TakeSnapshotIcon'.
        /// </summary>
        public Uri TakeSnapshotIcon
        {
            get
            {
                if ((m_bIgnoreGlobalConfiguration == true) && (m_refTakeSnapshotIcon != null))
                    return m_refTakeSnapshotIcon;

                return GlobalConfiguration.TakeSnapshotIcon;
            }
            set
            {
                m_refTakeSnapshotIcon = value;
                NotifyPropertyChanged("TakeSnapshotIcon");
            }
        } 
        #endregion public properties

        #region constructors

        /// <summary>
        /// Constructor
        /// <para>Initializes the 'IFWAnnotationConfiguration' class.</para>
        /// </summary>
        public IFWAnnotationConfiguration()
            : this(false)
        {
        }

        /// <summary>
        /// Constructor
        /// <para>Initializes the 'IFWAnnotationConfiguration' class.</para>
        /// </summary>
        public IFWAnnotationConfiguration(bool ignoreGlobalConfiguration)
        {
            // This must be set before the collections are assigned. HandleAvailableStrokesChanged
            // calls UpdateStrokeIcons, which checks this flag.
            m_bIgnoreGlobalConfiguration = ignoreGlobalConfiguration;

            // Define default available colors.
            AvailableColors = new IFWColorCollection()
            {
                new IFWColor("#FF1D71B8"),
                new IFWColor("#FF3C3C3B"),
                new IFWColor("#FF95C11F")
            };

            // Define default available strokes.
            AvailableStrokes = new IFWStrokeInfoCollection()
            {
                new IFWStrokeInfo(5.0, 5.0, 1.0, @"pack://application:,,,/IFWControls;Component/Resources/Bitmaps/Annotations/pt1.png", false),
                new IFWStrokeInfo(12.0, 12.0, 0.7, @"pack://application:,,,/IFWControls;Component/Resources/Bitmaps/Annotations/pt2.png", true)
            };

            // This runs after both collections exist, so indices 0/0 resolve to the first default
            // pen and colour. It also sets EditingMode to Ink through UpdateStrokeProperties.
            SelectPenAndColorByDefault();

            // The subscription is made only when the global icons are in use. GlobalConfiguration
            // is static, so this instance stays reachable until Dispose removes these handlers.
            if (m_bIgnoreGlobalConfiguration == false)
            {
                // Subscribe events.
                GlobalConfiguration.PenIconsChanged += OnGlobalConfigurationPenIconsChanged;
                GlobalConfiguration.EraserIconChanged += OnGlobalConfigurationEraserIconChanged;
                GlobalConfiguration.WipeIconChanged += OnGlobalConfigurationWipeIconChanged;
                GlobalConfiguration.TakeSnapshotIconChanged += OnGlobalConfigurationTakeSnapshotIconChanged;
            }
        }
        #endregion constructors

        #region Tree event
        /// <summary>
        /// An event reporting that the 'EraseAllRequested' event just happen.
        /// </summary>
        public event IFWTreeEventHandler EraseAllRequested
        {
            add
            {
                // The handler is routed through the tree's Bubbling event, so it can receive
                // requests raised by descendant nodes as well as by this node.
                AddTreeEventHandler(EraseAllRequestedTreeEvent, value);
            }
            remove
            {
                RemoveTreeEventHandler(EraseAllRequestedTreeEvent, value);
            }
        }

        /// <summary>
        /// Raises the <see cref="EraseAllRequested"/> event.
        /// </summary>
        protected void RaiseEraseAllRequested()
        {
            RaiseEvent(new IFWTreeEventArgs(EraseAllRequestedTreeEvent, this));
        }
        #endregion Tree event

        #region Methods
        /// <summary>
        /// Call this method to activate the annotation configuration.
        /// </summary>
        public void TurnDrawingModeOn()
        {
            IsToolActivated = true;
        }

        /// <summary>
        /// Call this method to deactivate the annotation configuration.
        /// </summary>
        public void TurnDrawingModeOff()
        {
            IsToolActivated = false;
        }

        /// <summary>
        /// Call this method to erase all elements in the annotation configuration.
        /// </summary>
        public void EraseAll()
        {
            // Erasing is only requested here. The connected views that handle EraseAllRequested
            // remove the strokes, and the settings on this object are unchanged.
            RaiseEraseAllRequested();
        }

        /// <summary>
        /// Call this method to activate the eraser in the annotation configuration.
        /// </summary>
        public void TurnEraseModeOn()
        {
            // Through HandleEditingModeChanged this clears the pen and colour selection while
            // keeping the current mode.
            EditingMode = IFWInkEditingMode.EraseByPoint;
        }
        
        /// <summary>
        /// Call this method to deactivate the eraser in the annotation configuration.
        /// </summary>
        public void TurnEraseModeOff()
        {
            // The selection was cleared on erase, so with both indices at -1 the Ink handler
            // selects the first pen and colour.
            EditingMode = IFWInkEditingMode.Ink;
        }

        /// <summary>
        /// Call this method to change the stroke.
        /// </summary>
        /// <param name="nStrokeIndex">The new stroke index.</param>
        /// <param name="nStrokeColorIndex">The new stroke color index.</param>
        public void ChangeStroke(int nStrokeIndex, int nStrokeColorIndex)
        {
            // The pen is set first, so its handler may already restore a remembered colour. The
            // explicit colour set that follows then replaces it. When the stroke index is
            // unchanged its handler is skipped.
            SelectedStrokeIndex = nStrokeIndex;
            SelectedStrokeColorIndex = nStrokeColorIndex;
        }

        /// <summary>
        /// Call this method to take a snapshot from the visual.
        /// </summary>
        public virtual void TakeSnapshot()
        {
        }

        /// <summary>
        /// Call this method to change the pen color.
        /// </summary>
        /// <param name="strPenColor">The new pen color.</param>
        public void ChangePenColor(string strPenColor)
        {
            IFWColor refNewColor = new IFWColor(strPenColor);
            // Only the RGB of the parsed string is used. Any alpha in the string is replaced by
            // the current StrokeOpacity times 255. Example: with opacity 1.0 the alpha is 255.
            StrokeColor = new IFWColor() { A = (byte)(StrokeOpacity * 255), R = refNewColor.R, G = refNewColor.G, B = refNewColor.B };
        }

        /// <summary>
        /// Call this method to set the pen visual.
        /// </summary>
        /// <param name="dPenThickness">Pen thickness.</param>
        /// <param name="dPenOpacity">Pen opacity.</param>
        /// <param name="bScalePenWhenResize">True to scale the pen when resizing it.</param>
        public void ChangePen(double dPenThickness, double dPenOpacity, bool bScalePenWhenResize)
        {
            // Width and height both receive the thickness, so the pen is round. Each setter fires
            // its own notification. A value equal to the current one, as judged by
            // IFWMathHelper.Equal, raises nothing.
            StrokeWidth = dPenThickness;
            StrokeHeight = dPenThickness;
            StrokeOpacity = dPenOpacity;
            ScaleStrokeWhenResize = bScalePenWhenResize;

            // The opacity setter does not touch the colour's alpha, so the alpha is rebuilt here
            // from the new opacity. Example: opacity 0.5 gives (byte)127.5, which is 127.
            StrokeColor = new IFWColor() { A = (byte)(StrokeOpacity * 255), R = StrokeColor.R, G = StrokeColor.G, B = StrokeColor.B };
        }
       
        /// <summary>
        /// Call this method to change the stroke informations.
        /// </summary>
        protected void UpdateStrokeProperties()
        {
            // An index of -1 or one out of range leaves the current width, height and opacity
            // untouched; it does not reset them. The same applies to a null collection.
            if ((AvailableStrokes != null) && (SelectedStrokeIndex >= 0) && (SelectedStrokeIndex < AvailableStrokes.Count))
            {
                IFWStrokeInfo refCurrentStroke = AvailableStrokes[SelectedStrokeIndex];
                StrokeWidth = refCurrentStroke.StrokeWidth;
                StrokeHeight = refCurrentStroke.StrokeHeight;
                StrokeOpacity = refCurrentStroke.StrokeOpacity;
                ScaleStrokeWhenResize = refCurrentStroke.ScaleStrokeWhenResize;

                // The flag is true only while an erase mode clears both selections, so clearing
                // them there does not switch the mode back to Ink and undo the erase mode that was
                // just chosen.
                if (m_bDontChangeEditingMode == false)
                {
                    EditingMode = IFWInkEditingMode.Ink;
                }
            }

            // The colour is applied after the pen, so that its alpha uses the opacity the pen just
            // set.
            if ((AvailableColors != null) && (SelectedStrokeColorIndex >= 0) && (SelectedStrokeColorIndex < AvailableColors.Count))
            {
                var refCurrentColor = AvailableColors[SelectedStrokeColorIndex];
                // The alpha is the palette alpha scaled by the pen opacity. StrokeOpacity must
                // already hold the new pen's value, which is why the pen block runs first.
                // Example: a palette alpha of 255 with opacity 0.7 gives (byte)178.5, which is
                // 178. The cast truncates.
                StrokeColor = new IFWColor() { A = (byte)(StrokeOpacity * refCurrentColor.A), R = refCurrentColor.R, G = refCurrentColor.G, B = refCurrentColor.B };

                if (m_bDontChangeEditingMode == false)
                {
                    EditingMode = IFWInkEditingMode.Ink;
                }
            }
        }

        /// <summary>
        /// Call this method to change the pen icons.
        /// </summary>
        protected void UpdateStrokeIcons()
        {
            // Instances that ignore the global configuration keep the icon paths given in their
            // stroke list.
            if (m_bIgnoreGlobalConfiguration == true)
                return;

            if (AvailableStrokes != null)
            {
                foreach (IFWStrokeInfo refStroke in AvailableStrokes)
                {
                    Tuple<Uri, Uri> refPenIcons = GlobalConfiguration.GetIconsForPen(refStroke.StrokeWidth, refStroke.StrokeHeight, refStroke.StrokeOpacity);
                    // When the global lookup returns null, or returns null items, the stroke keeps
                    // its current icon paths.
                    if (refPenIcons != null)
                    {
                        if (refPenIcons.Item1 != null)
                            refStroke.StrokeIcon = refPenIcons.Item1.ToString();

                        if (refPenIcons.Item2 != null)
                            refStroke.SelectedStrokeIcon = refPenIcons.Item2.ToString();
                    }
                }
            }
        }

        /// <summary>
        /// Call this method to select the default strokes and colors.
        /// </summary>
        public void SelectPenAndColorByDefault()
        {
            SelectedStrokeIndex = 0;
            SelectedStrokeColorIndex = 0;
        }

        /// <summary>
        /// Called when the pen icons changed.
        /// </summary>
        /// <param name="sender">The object at the origin of the event.</param>
        /// <param name="eventArgs">Event data.</param>
        protected void OnGlobalConfigurationPenIconsChanged(object sender, EventArgs eventArgs)
        {
            UpdateStrokeIcons();
        }

        /// <summary>
        /// Called when the take snapshot icon changed.
        /// </summary>
        /// <param name="sender">The object at the origin of the event.</param>
        /// <param name="args">Event data.</param>
        protected void OnGlobalConfigurationTakeSnapshotIconChanged(object sender, IFWPropertyChangedEventArgs<Uri> args)
        {
            NotifyPropertyChanged("TakeSnapshotIcon");
        }

        /// <summary>
        /// Called when the wipe icon changed.
        /// </summary>
        /// <param name="sender">The object at the origin of the event.</param>
        /// <param name="args">Event data.</param>
        protected void OnGlobalConfigurationWipeIconChanged(object sender, IFWPropertyChangedEventArgs<Uri> args)
        {
            NotifyPropertyChanged("WipeIcon");
        }

        /// <summary>
        /// Called when the eraser icon changed.
        /// </summary>
        /// <param name="sender">The object at the origin of the event.</param>
        /// <param name="args">Event data.</param>
        protected void OnGlobalConfigurationEraserIconChanged(object sender, IFWPropertyChangedEventArgs<Uri> args)
        {
            NotifyPropertyChanged("EraserIcon");
        }

        /// <summary>
        /// Call this method to dispose this object and all children.
        /// </summary>
        public override void Dispose()
        {
            // This must match the constructor's condition, so that only the handlers that were
            // added get removed.
            if (m_bIgnoreGlobalConfiguration == false)
            {
                // Unsubscribe events.
                GlobalConfiguration.PenIconsChanged -= OnGlobalConfigurationPenIconsChanged;
                GlobalConfiguration.EraserIconChanged -= OnGlobalConfigurationEraserIconChanged;
                GlobalConfiguration.WipeIconChanged -= OnGlobalConfigurationWipeIconChanged;
                GlobalConfiguration.TakeSnapshotIconChanged -= OnGlobalConfigurationTakeSnapshotIconChanged;
            }

            // The static subscriptions are released before the base dispose.
            base.Dispose();
        } 
        #endregion Methods
    }
}
