/*
 * Base for resize handles: it tracks the adorned item's Width and Height design properties and
 * whether each is bound. When the visual model changes, ManageDesignProperties resolves the item's
 * design composite, and SetDesignProperties looks up the ContainerInterface/Width and Height
 * properties. The read-only setters trigger callbacks that move the value-changed subscription and
 * a tagged reference from the old property to the new one. They then recompute the bound flags,
 * and any change to those flags calls UpdateIsEnabledProperty. Resize work itself is left to
 * subclasses: InitializeResize on mouse-down, PerformResize per drag step and FinalizeResize at
 * drag end. Each step applies to every thumb in the shared consolidated list whose horizontal and
 * vertical alignment match this thumb's.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;

using SellaNex.MVVM.ViewModel;
using SellaNex.Presentation.Model.Common;
using SellaNex.Composer.Common;
using SellaNex.Composer.Common.Interfaces.Services;

namespace SellaNex.Composer.Extension.DotNet
{
    public abstract class ResizeManipulationThumb : ManipulationThumb
    {
        /// <summary>
        /// State kept for subclasses between InitializeResize and FinalizeResize; this class never
        /// reads or writes it.
        /// </summary>
        protected Double m_dOrigineAngle;
        protected Size m_sizOriginalSize;
        protected Point m_ptOriginalPosition;
        protected Double m_dRatio;

        /// <summary>
        /// Subclass hooks: UpdateIsEnabledProperty reacts to the bound flags, and within one drag
        /// the resize steps run in the order InitializeResize, PerformResize, FinalizeResize.
        /// </summary>
        protected abstract void UpdatePositionAndSizeProperties(Double dX, Double dY, Double dWidth, Double dHeight, Boolean bUndoable);
        protected abstract void UpdateIsEnabledProperty();
        protected abstract void InitializeResize();
        protected abstract void PerformResize(Point deltaPoint, Point localDeltaPoint);
        protected abstract void FinalizeResize(TimeSpan timDragTime, Point ptTotalDelta);

        #region IsWidthPropertyBound
        /// <summary>
        /// Read-only to callers; only this class and its subclasses can change it, through
        /// SetIsWidthPropertyBound.
        /// </summary>
        public Boolean IsWidthPropertyBound
        {
            get { return (Boolean)GetValue(IsWidthPropertyBoundProperty); }
        }

        protected void SetIsWidthPropertyBound(Boolean value)
        {
            SetValue(IsWidthPropertyBoundPropertyKey, value);
        }

        /// <summary>
        /// Default false. WPF calls the callback only when the value actually changes, so setting
        /// the same flag again does not refresh the enabled state.
        /// </summary>
        private static readonly DependencyPropertyKey IsWidthPropertyBoundPropertyKey =
            DependencyProperty.RegisterReadOnly("IsWidthPropertyBound", typeof(Boolean),
                    typeof(ResizeManipulationThumb), new FrameworkPropertyMetadata(false, OnIsWidthPropertyBoundChanged));


        public static readonly DependencyProperty IsWidthPropertyBoundProperty =
            IsWidthPropertyBoundPropertyKey.DependencyProperty;

        private static void OnIsWidthPropertyBoundChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ResizeManipulationThumb refResizeManipulationThumb = (ResizeManipulationThumb)d;
            Boolean oldIsWidthPropertyBound = (Boolean)e.OldValue;
            Boolean newIsWidthPropertyBound = refResizeManipulationThumb.IsWidthPropertyBound;

            // Forwards to the virtual overload so that subclasses can extend the reaction.
            refResizeManipulationThumb.OnIsWidthPropertyBoundChanged(oldIsWidthPropertyBound, newIsWidthPropertyBound);
        }

        // refreshes the resize thumb when the designer modifies the resize binding  
        protected virtual void OnIsWidthPropertyBoundChanged(Boolean oldIsWidthPropertyBound, Boolean newIsWidthPropertyBound)
        {
            UpdateIsEnabledProperty();
        }
        #endregion IsWidthPropertyBound


        #region IsHeightPropertyBound
        /// <summary>
        /// Same read-only pattern as IsWidthPropertyBound, driven by the height design property.
        /// </summary>
        public Boolean IsHeightPropertyBound
        {
            get { return (Boolean)GetValue(IsHeightPropertyBoundProperty); }
        }

        protected void SetIsHeightPropertyBound(Boolean value)
        {
            SetValue(IsHeightPropertyBoundPropertyKey, value);
        }

        private static readonly DependencyPropertyKey IsHeightPropertyBoundPropertyKey =
            DependencyProperty.RegisterReadOnly("IsHeightPropertyBound", typeof(Boolean),
                    typeof(ResizeManipulationThumb), new FrameworkPropertyMetadata(false, OnIsHeightPropertyBoundChanged));

        public static readonly DependencyProperty IsHeightPropertyBoundProperty =
            IsHeightPropertyBoundPropertyKey.DependencyProperty;

        private static void OnIsHeightPropertyBoundChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ResizeManipulationThumb refResizeManipulationThumb = (ResizeManipulationThumb)d;
            Boolean oldIsHeightPropertyBound = (Boolean)e.OldValue;
            Boolean newIsHeightPropertyBound = refResizeManipulationThumb.IsHeightPropertyBound;

            refResizeManipulationThumb.OnIsHeightPropertyBoundChanged(oldIsHeightPropertyBound, newIsHeightPropertyBound);
        }

        // refreshes the resize thumb when the designer modifies the resize binding 
        protected virtual void OnIsHeightPropertyBoundChanged(Boolean oldIsHeightPropertyBound, Boolean newIsHeightPropertyBound)
        {
            UpdateIsEnabledProperty();
        }
        #endregion IsHeightPropertyBound

        #region DesignWidthProperty
        public DesignPropertyVM DesignWidthProperty
        {
            get { return (DesignPropertyVM)GetValue(DesignWidthPropertyProperty); }
        }
        protected void SetDesignWidthProperty(DesignPropertyVM value)
        {
            SetValue(DesignWidthPropertyPropertyKey, value);
        }
        /// <summary>
        /// Null by default. Only this class hierarchy can set it, and each change runs the handover
        /// in OnDesignWidthPropertyChanged.
        /// </summary>
        private static readonly DependencyPropertyKey DesignWidthPropertyPropertyKey =
            DependencyProperty.RegisterReadOnly("DesignWidthProperty", typeof(DesignPropertyVM),
                  typeof(ResizeManipulationThumb), new FrameworkPropertyMetadata(null, OnDesignWidthPropertyChanged));

        public static readonly DependencyProperty DesignWidthPropertyProperty = DesignWidthPropertyPropertyKey.DependencyProperty;

        private static void OnDesignWidthPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ResizeManipulationThumb refItem = (ResizeManipulationThumb)d;
            DesignPropertyVM designWidthPropertyVMOld = (DesignPropertyVM)e.OldValue;
            DesignPropertyVM designWidthPropertyVMNew = refItem.DesignWidthProperty;

            refItem.OnDesignWidthPropertyChanged(designWidthPropertyVMOld, designWidthPropertyVMNew);
        }

        /// <summary>
        /// The old property is unsubscribed and released under the same tag it was referenced with,
        /// and only then is the new one taken. So a property holds at most one "RMat_DWP" reference
        /// from this thumb. Passing null just detaches the old property.
        /// </summary>
        protected virtual void OnDesignWidthPropertyChanged(DesignPropertyVM oldDesignWidthProperty, DesignPropertyVM newDesignWidthProperty)
        {
            if (oldDesignWidthProperty != null)
            {
                oldDesignWidthProperty.ValueChanged -= OnDesignWidthPropertyValueChanged;
                oldDesignWidthProperty.RemoveReference("RMat_DWP");
            }
            if (newDesignWidthProperty != null)
            {
                newDesignWidthProperty.AddReference("RMat_DWP");
                newDesignWidthProperty.ValueChanged += OnDesignWidthPropertyValueChanged;
            }
            // The bound flag is recomputed from the new property, even when that property is null.
            SetIsWidthPropertyBound(IsBoundProperty(newDesignWidthProperty));
        }

        protected void OnDesignWidthPropertyValueChanged(object sender, IFWPropertyChangedEventArgs<DesignValueVM> args)
        {
            // Any value change on the width property re-evaluates the flag from the property
            // currently held, not from the event arguments.
            SetIsWidthPropertyBound(IsBoundProperty(DesignWidthProperty));
        }
        #endregion DesignWidthProperty

        #region DesignHeightProperty
        public DesignPropertyVM DesignHeightProperty
        {
            get { return (DesignPropertyVM)GetValue(DesignHeightPropertyProperty); }
        }
        protected void SetDesignHeightProperty(DesignPropertyVM value)
        {
            SetValue(DesignHeightPropertyPropertyKey, value);
        }
        private static readonly DependencyPropertyKey DesignHeightPropertyPropertyKey =
            DependencyProperty.RegisterReadOnly("DesignHeightProperty", typeof(DesignPropertyVM),
                  typeof(ResizeManipulationThumb), new FrameworkPropertyMetadata(null, OnDesignHeightPropertyChanged));

        public static readonly DependencyProperty DesignHeightPropertyProperty = DesignHeightPropertyPropertyKey.DependencyProperty;

        private static void OnDesignHeightPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ResizeManipulationThumb refItem = (ResizeManipulationThumb)d;
            DesignPropertyVM designHeightPropertyVMOld = (DesignPropertyVM)e.OldValue;
            DesignPropertyVM designHeightPropertyVMNew = refItem.DesignHeightProperty;

            refItem.OnDesignHeightPropertyChanged(designHeightPropertyVMOld, designHeightPropertyVMNew);
        }

        /// <summary>
        /// Same handover as for width, using the "RMat_DHP" tag and the height flag.
        /// </summary>
        protected virtual void OnDesignHeightPropertyChanged(DesignPropertyVM oldDesignHeightProperty, DesignPropertyVM newDesignHeightProperty)
        {
            if (oldDesignHeightProperty != null)
            {
                oldDesignHeightProperty.ValueChanged -= OnDesignHeightPropertyValueChanged;
                oldDesignHeightProperty.RemoveReference("RMat_DHP");
            }
            if (newDesignHeightProperty != null)
            {
                newDesignHeightProperty.AddReference("RMat_DHP");
                newDesignHeightProperty.ValueChanged += OnDesignHeightPropertyValueChanged;
            }
            SetIsHeightPropertyBound(IsBoundProperty(newDesignHeightProperty));
        }

        protected void OnDesignHeightPropertyValueChanged(object sender, IFWPropertyChangedEventArgs<DesignValueVM> args)
        {
            SetIsHeightPropertyBound(IsBoundProperty(DesignHeightProperty));
        }
        #endregion DesignHeightProperty

        #region AllowNonProportionalResize
        /// <summary>
        /// Default true; this class stores it but never reads it.
        /// </summary>
        public Boolean AllowNonProportionalResize
        {
            get { return (Boolean)GetValue(AllowNonProportionalResizeProperty); }
            set { SetValue(AllowNonProportionalResizeProperty, value); }
        }
        #endregion


        public static readonly DependencyProperty AllowNonProportionalResizeProperty =
            DependencyProperty.Register("AllowNonProportionalResize", typeof(Boolean), typeof(ResizeManipulationThumb),
                new FrameworkPropertyMetadata(true));


        //-----------------------------------------------------------------------
        // OnMouseDownEvent
        //-----------------------------------------------------------------------
        protected override void OnMouseDownEvent(Object sender, MouseButtonEventArgs e)
        {
            // Base handling runs unconditionally, before the matching thumbs are initialized.
            base.OnMouseDownEvent(sender, e);

            //Get the ResizeManipulationThumb with the same Alignment... 
            List<ResizeManipulationThumb> refResizeManipulationThumbs = s_lstConsolidatedSelectedNewManipulationThumbs.Where(item => item is ResizeManipulationThumb 
                && item.HorizontalAlignment == HorizontalAlignment 
                && item.VerticalAlignment == VerticalAlignment).Select(item => item as ResizeManipulationThumb).ToList();

            // Matching by alignment means that pressing, say, the bottom-right handle of one item
            // initializes the bottom-right handles of every item in the consolidated list. The
            // drag and end steps further keep only those whose design composite is selected.
            foreach (ResizeManipulationThumb refItem in refResizeManipulationThumbs)
            {
                refItem.InitializeResize();
            }
        }

        /// <summary>
        /// Both deltas are passed through unchanged; each matching thumb applies them to its own
        /// item.
        /// </summary>
        protected override void ManageDrag(Point deltaPoint, Point localDeltaPoint)
        {
            //Get the ResizeManipulationThumb with the same Alignment... 
            List<ResizeManipulationThumb> refResizeManipulationThumbs = s_lstConsolidatedSelectedNewManipulationThumbs.Where(item => item is ResizeManipulationThumb
                && item.DesignComposite.IsSelected
                && item.HorizontalAlignment == HorizontalAlignment
                && item.VerticalAlignment == VerticalAlignment).Select(item => item as ResizeManipulationThumb).ToList();

            foreach (ResizeManipulationThumb refItem in refResizeManipulationThumbs) 
            {
                refItem.PerformResize(deltaPoint, localDeltaPoint);
            }
        }

        protected override void DragEnded(TimeSpan timDragTime, Point ptTotalDelta)
        {
            // Base end-of-drag handling runs first; then each matching, selected thumb finalizes
            // with the total drag time and delta.
            base.DragEnded(timDragTime, ptTotalDelta);

            //Get the ResizeManipulationThumb with the same Alignment... 
            List<ResizeManipulationThumb> refResizeManipulationThumbs = s_lstConsolidatedSelectedNewManipulationThumbs.Where(item => item is ResizeManipulationThumb
                && item.DesignComposite.IsSelected
                && item.HorizontalAlignment == HorizontalAlignment
                && item.VerticalAlignment == VerticalAlignment).Select(item => item as ResizeManipulationThumb).ToList();

            foreach (ResizeManipulationThumb refItem in refResizeManipulationThumbs) 
            {
                refItem.FinalizeResize(timDragTime, ptTotalDelta);
            }
        }

        //-----------------------------------------------------------------------
        // OnVisualModelChanged
        //-----------------------------------------------------------------------
        protected override void OnVisualModelChanged(CompositeModel oldAdornedItemModel, CompositeModel newAdornedItemModel)
        {
            // A new model brings new design properties, so they are resolved again.
            base.OnVisualModelChanged(oldAdornedItemModel, newAdornedItemModel);
            ManageDesignProperties();
        }

        protected virtual void ResetDesignProperties()
        {
            // Setting null runs the change callbacks, which unsubscribe and release the old
            // properties and recompute both bound flags.
            SetDesignWidthProperty(null);
            SetDesignHeightProperty(null);
        }

        protected virtual void SetDesignProperties(DesignLocalCompositeVM refDesignCompositeVM)
        {
            // The lookup holds each property under the temporary "RMT_SDP" tag. A null result,
            // once set, detaches any previous property.
            DesignPropertyVM refWidthProperty = refDesignCompositeVM.GetPropertyForBindingPath("ContainerInterface/Width", "RMT_SDP");
            DesignPropertyVM refHeightProperty = refDesignCompositeVM.GetPropertyForBindingPath("ContainerInterface/Height", "RMT_SDP");
            SetDesignWidthProperty(refWidthProperty);
            SetDesignHeightProperty(refHeightProperty);

            // The temporary reference is released only after the setters have taken their own
            // tagged reference, so the property stays referenced throughout the handover.
            if (refWidthProperty != null)
            {
                refWidthProperty.RemoveReference("RMT_SDP");
            }

            if (refHeightProperty != null)
            {
                refHeightProperty.RemoveReference("RMT_SDP");
            }
        }

        protected void ManageDesignProperties()
        {
            // Without a model, both design properties are cleared.
            if (VisualModel == null)
            {
                ResetDesignProperties();
                return;
            }

            // Resolve a DC per model instance
            IDesignCompositeManager srvDesignCompositeMgr = ServicesLocator.Resolve<IDesignCompositeManager>();
            // The composite is likewise held under a temporary tag and released once the
            // properties have been taken from it. If no composite is returned, the current design
            // properties are left as they are.
            DesignLocalCompositeVM refDesignCompositeVM = srvDesignCompositeMgr.GetDesignComposite(VisualModel, "RMnT_MDP");
            if (refDesignCompositeVM != null)
            {
                SetDesignProperties(refDesignCompositeVM);
                refDesignCompositeVM.RemoveReference("RMnT_MDP");
            }
        }
    }
}
