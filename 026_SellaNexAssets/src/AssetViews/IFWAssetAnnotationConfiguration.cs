/*
 * Keeps an annotation configuration and one attached asset view in two-way sync. Setting AssetView
 * moves this object's handlers from the old view's change events to the new view's, then copies
 * the new view's current values into the configuration. After that, change events raised by the
 * view copy values into the configuration through the OnAssetView handlers and the
 * Update...FromAssetView methods. The overridden Handle...Changed hooks from the base class copy
 * the configuration's values back into the view through the Update...ToAssetView methods. Each
 * copy step does nothing while no view is attached, and Dispose detaches the view before the base
 * class is disposed.
 */
using System;

using SellaNex.MVVM.ViewModel;
using SellaNex.Common;
using SellaNex.Assets.Features.AssetViews;
using SellaNex.Assets.Common;

namespace SellaNex.Assets.AssetViews
{
    /// <summary>
    /// Implementation of <see cref="IFWAnnotationConfiguration"/> that handles
    /// the synchronization between the annotations and an <see cref="IIFWAnnotateConfigurableAssetView"/>.
    /// </summary>
    public class IFWAssetAnnotationConfiguration : IFWAnnotationConfiguration
    {
        #region Members

        /// <summary>
        /// The currently attached view. Assign it through AssetView rather than directly, so that
        /// the event subscriptions made in HandleAssetViewChanged always belong to the view held
        /// here.
        /// </summary>
        protected IIFWAnnotateConfigurableAssetView m_refAssetView;

        #endregion

        #region Properties

        public IIFWAnnotateConfigurableAssetView AssetView
        {
            get
            {
                return m_refAssetView;
            }
            set
            {
                // Captured before the field is overwritten, so HandleAssetViewChanged can still
                // unsubscribe from the old view.
                var refOldValue = m_refAssetView;

                // With the default validation, assigning the same view again fails here. No
                // rewiring, no pull and no notification take place.
                if (ValidateAssetViewChange(refOldValue, value))
                {
                    // The field is assigned before HandleAssetViewChanged runs because every
                    // Update...FromAssetView method reads the AssetView property. In the reverse
                    // order, the pull would read the old view.
                    m_refAssetView = value;
                    HandleAssetViewChanged(refOldValue, m_refAssetView);

                    // Both notifications are raised only after rewiring and the pull are done.
                    // Listeners therefore see a configuration that already holds the new view's
                    // values.
                    NotifyPropertyChanged("AssetView");
                    RaiseAssetViewChanged(refOldValue, m_refAssetView);
                }
            }
        }

        #endregion

        #region Events

        public event IFWPropertyChangedEventHandler<IIFWAnnotateConfigurableAssetView> AssetViewChanged;

        /// <summary>
        /// Raised with the old and new view. The null check makes the call do nothing when there
        /// are no subscribers.
        /// </summary>
        protected void RaiseAssetViewChanged(IIFWAnnotateConfigurableAssetView refOldValue, IIFWAnnotateConfigurableAssetView refNewValue)
        {
            if (AssetViewChanged != null)
            {
                AssetViewChanged(this, new IFWPropertyChangedEventArgs<IIFWAnnotateConfigurableAssetView>(refOldValue, refNewValue));
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Because the field starts as null, any non-null view passes the default validation and is
        /// wired and pulled right away, while null leaves nothing wired. The virtual Validate and
        /// Handle methods run here, so a subclass override of them executes before the subclass
        /// constructor body.
        /// </summary>
        public IFWAssetAnnotationConfiguration(IIFWAnnotateConfigurableAssetView refAssetView) : base()
        {
            AssetView = refAssetView;
        }

        /// <summary>
        /// Same as the other constructor, except that ignoreGlobalConf is passed to the base class
        /// first.
        /// </summary>
        public IFWAssetAnnotationConfiguration(IIFWAnnotateConfigurableAssetView refAssetView, bool ignoreGlobalConf) : base(ignoreGlobalConf)
        {
            AssetView = refAssetView;
        }

        #endregion

        /// <summary>
        /// Comparing the two interface-typed values uses reference equality. An override can return
        /// false to refuse a change, and the setter then leaves everything as it was.
        /// </summary>
        protected virtual bool ValidateAssetViewChange(IIFWAnnotateConfigurableAssetView refOldValue, IIFWAnnotateConfigurableAssetView refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Update handlers and properties.
        /// </summary>
        protected virtual void HandleAssetViewChanged(IIFWAnnotateConfigurableAssetView refOldValue, IIFWAnnotateConfigurableAssetView refNewValue)
        {
            // The old view is detached first so that it can no longer push values into this
            // configuration once it has been replaced.
            if (refOldValue != null)
            {
                refOldValue.ShowDrawingGridChanged -= OnAssetViewShowDrawingGridChanged;
                refOldValue.EditingModeChanged -= OnAssetViewEditingModeChanged;
                refOldValue.AvailableColorsChanged -= OnAssetViewAvailableColorsChanged;
                refOldValue.AvailableStrokesChanged -= OnAssetViewAvailableStrokesChanged;
                refOldValue.IsToolActivatedChanged -= OnAssetViewIsToolActivatedChanged;
                refOldValue.ShowDrawingLabelChanged -= OnAssetViewShowDrawingLabelChanged;
                refOldValue.DrawingLabelChanged -= OnAssetViewDrawingLabelChanged;
                refOldValue.EraseAllLabelChanged -= OnAssetViewEraseAllLabelChanged;
                refOldValue.AnnotationVeilColorChanged -= this.OnAssetViewVeilColorChanged;
                refOldValue.DrawingToolsIconChanged -= this.OnAssetViewDrawingToolsIconChanged;
                refOldValue.DrawingToolsIconActivatedChanged -= this.OnAssetViewDrawingToolsIconActivatedChanged;

                // The snapshot event exists only on IFWAbstractViewVM, so views of any other type
                // get no snapshot wiring.
                if (refOldValue is IFWAbstractViewVM)
                {
                    (refOldValue as IFWAbstractViewVM).IsSnapshotEnabledChanged -= OnAssetViewIsSnapshotEnabledChanged;
                }
            }
            
            // A null new view, as in Dispose, only detaches and leaves the configuration's values
            // as they were.
            if (refNewValue != null)
            {
                refNewValue.ShowDrawingGridChanged += OnAssetViewShowDrawingGridChanged;
                refNewValue.EditingModeChanged += OnAssetViewEditingModeChanged;
                refNewValue.AvailableColorsChanged += OnAssetViewAvailableColorsChanged;
                refNewValue.AvailableStrokesChanged += OnAssetViewAvailableStrokesChanged;
                refNewValue.IsToolActivatedChanged += OnAssetViewIsToolActivatedChanged;
                refNewValue.ShowDrawingLabelChanged += OnAssetViewShowDrawingLabelChanged;
                refNewValue.DrawingLabelChanged += OnAssetViewDrawingLabelChanged;
                refNewValue.EraseAllLabelChanged += OnAssetViewEraseAllLabelChanged;
                refNewValue.AnnotationVeilColorChanged += this.OnAssetViewVeilColorChanged;
                refNewValue.DrawingToolsIconChanged += this.OnAssetViewDrawingToolsIconChanged;
                refNewValue.DrawingToolsIconActivatedChanged += this.OnAssetViewDrawingToolsIconActivatedChanged;

                if (refNewValue is IFWAbstractViewVM)
                {
                    (refNewValue as IFWAbstractViewVM).IsSnapshotEnabledChanged += OnAssetViewIsSnapshotEnabledChanged;
                }

                // A view with no collection is seeded with the configuration's own collection
                // before the pull. Otherwise the pull on the next lines would copy null into the
                // configuration. For example, with the view's colors null and the configuration
                // holding collection C, the view receives C and the pull copies C back.
                if (refNewValue.AvailableColors == null) UpdateAvailableColorsToAssetView();
                if (refNewValue.AvailableStrokes == null) UpdateAvailableStrokesToAssetView();

                // The view's values win over the configuration's for everything the pull covers.
                // StrokeColor, StrokeWidth and ShowAnnotations are not pulled, so the
                // configuration keeps its values for those.
                UpdateAllPropertiesFromAssetView();
            }
        }

        /// <summary>
        /// Each override below lets the base class finish its own handling before pushing the
        /// configuration's new value into the view.
        /// </summary>
        protected override void HandleAvailableColorsChanged(IFWColorCollection refOldValue, IFWColorCollection refNewValue)
        {
            base.HandleAvailableColorsChanged(refOldValue, refNewValue);
            UpdateAvailableColorsToAssetView();
        }

        protected override void HandleAvailableStrokesChanged(IFWStrokeInfoCollection refOldValue, IFWStrokeInfoCollection refNewValue)
        {
            base.HandleAvailableStrokesChanged(refOldValue, refNewValue);
            UpdateAvailableStrokesToAssetView();
        }

        protected override void HandleEditingModeChanged(IFWInkEditingMode refOldValue, IFWInkEditingMode refNewValue)
        {
            base.HandleEditingModeChanged(refOldValue, refNewValue);
            UpdateEditingModeToAssetView();
        }

        protected override void HandleIsToolActivatedChanged(bool refOldValue, bool refNewValue)
        {
            base.HandleIsToolActivatedChanged(refOldValue, refNewValue);
            UpdateIsToolActivatedToAssetView();
        }

        /// <summary>
        /// ShowAnnotations is written to the view's ShowDrawingTools. No handler reads that
        /// property back, so this mapping runs in one direction only.
        /// </summary>
        protected override void HandleShowAnnotationsChanged(bool refOldValue, bool refNewValue)
        {
            base.HandleShowAnnotationsChanged(refOldValue, refNewValue);
            UpdateShowAnnotationsToAssetView();
        }

        protected override void HandleShowDrawingGridChanged(bool refOldValue, bool refNewValue)
        {
            base.HandleShowDrawingGridChanged(refOldValue, refNewValue);
            UpdateShowDrawingGridToAssetView();
        }

        protected override void HandleStrokeWidthChanged(double refOldValue, double refNewValue)
        {
            base.HandleStrokeWidthChanged(refOldValue, refNewValue);
            UpdateStrokeWidthToAssetView();
        }

        protected override void HandleStrokeColorChanged(IFWColor refOldValue, IFWColor refNewValue)
        {
            base.HandleStrokeColorChanged(refOldValue, refNewValue);
            UpdateStrokeColorToAssetView();
        }

        protected override void HandleShowDrawingLabelChanged(bool refOldValue, bool refNewValue)
        {
            base.HandleShowDrawingLabelChanged(refOldValue, refNewValue);
            UpdateShowDrawingLabelToAssetView();
        }

        protected override void HandleDrawingLabelChanged(string refOldValue, string refNewValue)
        {
            base.HandleDrawingLabelChanged(refOldValue, refNewValue);
            UpdateDrawingLabelToAssetView();
        }

        protected override void HandleEraseAllLabelChanged(string refOldValue, string refNewValue)
        {
            base.HandleEraseAllLabelChanged(refOldValue, refNewValue);
            UpdateEraseAllLabelToAssetView();
        }

        protected override void HandleVeilColorChanged(IFWColor refOldValue, IFWColor refNewValue)
        {
            base.HandleVeilColorChanged(refOldValue, refNewValue);
            this.UpdateVeilColorToAssetView();
        }

        /// <summary>
        /// Both icon hooks push the normal and the activated icon together.
        /// </summary>
        protected override void HandleDrawingToolsIconChanged(Uri refOldValue, Uri refNewValue)
        {
            base.HandleDrawingToolsIconChanged(refOldValue, refNewValue);
            this.UpdateDrawingToolsIconToAssetView();
        }

        protected override void HandleDrawingToolsIconActivatedChanged(Uri refOldValue, Uri refNewValue)
        {
            base.HandleDrawingToolsIconActivatedChanged(refOldValue, refNewValue);
            UpdateDrawingToolsIconToAssetView();
        }

        /// <summary>
        /// The view-to-configuration handlers ignore the event arguments and re-read the current
        /// value from AssetView.
        /// </summary>
        protected void OnAssetViewIsToolActivatedChanged(object sender, IFWPropertyChangedEventArgs<bool> args)
        {
            UpdateIsToolActivatedFromAssetView();
        }

        protected void OnAssetViewShowDrawingGridChanged(object sender, IFWPropertyChangedEventArgs<bool> args)
        {
            UpdateShowDrawingGridFromAssetView();
        }

        protected void OnAssetViewEditingModeChanged(object sender, IFWPropertyChangedEventArgs<IFWInkEditingMode> args)
        {
            UpdateEditingModeFromAssetView();
        }

        protected void OnAssetViewAvailableColorsChanged(object sender, IFWPropertyChangedEventArgs<IFWColorCollection> args)
        {
            UpdateAvailableColorsFromAssetView();
        }

        protected void OnAssetViewAvailableStrokesChanged(object sender, IFWPropertyChangedEventArgs<IFWStrokeInfoCollection> args)
        {
            UpdateAvailableStrokesFromAssetView();
        }

        /// <summary>
        /// Subscribed only when the view is an IFWAbstractViewVM.
        /// </summary>
        protected void OnAssetViewIsSnapshotEnabledChanged(object sender, IFWPropertyChangedEventArgs<bool> args)
        {
            UpdateIsSnapshotEnabledFromAssetView();
        }

        protected void OnAssetViewShowDrawingLabelChanged(object sender, IFWPropertyChangedEventArgs<bool> args)
        {
            UpdateShowDrawingLabelFromAssetView();
        }

        protected void OnAssetViewDrawingLabelChanged(object sender, IFWPropertyChangedEventArgs<string> args)
        {
            UpdateDrawingLabelFromAssetView();
        }

        protected void OnAssetViewEraseAllLabelChanged(object sender, IFWPropertyChangedEventArgs<string> args)
        {
            UpdateEraseAllLabelFromAssetView();
        }

        /// <summary>
        /// These three handlers are private, unlike the others, so subclasses cannot subscribe or
        /// unsubscribe them directly.
        /// </summary>
        private void OnAssetViewVeilColorChanged(object sender, IFWPropertyChangedEventArgs<IFWColor> args)
        {
            this.UpdateVeilColorFromAssetView();
        }

        private void OnAssetViewDrawingToolsIconChanged(object sender, IFWPropertyChangedEventArgs<Uri> args)
        {
            this.UpdateDrawingToolsIconFromAssetView();
        }

        private void OnAssetViewDrawingToolsIconActivatedChanged(object sender, IFWPropertyChangedEventArgs<Uri> args)
        {
            this.UpdateDrawingToolsIconFromAssetView();
        }

        /// <summary>
        /// Eleven pulls, one for each property the configuration mirrors from the view. The last
        /// call copies both drawing-tool icons.
        /// </summary>
        protected void UpdateAllPropertiesFromAssetView()
        {
            UpdateIsToolActivatedFromAssetView();
            UpdateEditingModeFromAssetView();
            UpdateShowDrawingGridFromAssetView();
            UpdateAvailableColorsFromAssetView();
            UpdateAvailableStrokesFromAssetView();
            UpdateIsSnapshotEnabledFromAssetView();
            UpdateShowDrawingLabelFromAssetView();
            UpdateDrawingLabelFromAssetView();
            UpdateEraseAllLabelFromAssetView();
            this.UpdateVeilColorFromAssetView();
            this.UpdateDrawingToolsIconFromAssetView();
        }

        /// <summary>
        /// Each pull is skipped while no view is attached, leaving the configuration's current
        /// value in place.
        /// </summary>
        protected void UpdateEditingModeFromAssetView()
        {
            if (AssetView != null)
                EditingMode = AssetView.EditingMode;
        }

        protected void UpdateIsToolActivatedFromAssetView()
        {
            if (AssetView != null)
                IsToolActivated = AssetView.IsToolActivated;
        }

        protected void UpdateShowDrawingGridFromAssetView()
        {
            if (AssetView != null)
                ShowDrawingGrid = AssetView.ShowDrawingGrid;
        }

        protected void UpdateAvailableColorsFromAssetView()
        {
            if (AssetView != null)
                AvailableColors = AssetView.AvailableColors;
        }

        protected void UpdateAvailableStrokesFromAssetView()
        {
            if (AssetView != null)
                AvailableStrokes = AssetView.AvailableStrokes;
        }

        /// <summary>
        /// The type test also fails for null. When the view is not an IFWAbstractViewVM,
        /// IsSnapshotEnabled keeps its current value.
        /// </summary>
        protected void UpdateIsSnapshotEnabledFromAssetView()
        {
            if (AssetView is IFWAbstractViewVM)
                IsSnapshotEnabled = (AssetView as IFWAbstractViewVM).IsSnapshotEnabled;
        }

        protected void UpdateShowDrawingLabelFromAssetView()
        {
            if (AssetView != null)
                ShowDrawingLabel = AssetView.ShowDrawingLabel;
        }

        protected void UpdateDrawingLabelFromAssetView()
        {
            if (AssetView != null)
                DrawingLabel = AssetView.DrawingLabel;
        }

        protected void UpdateEraseAllLabelFromAssetView()
        {
            if (AssetView != null)
                EraseAllLabel = AssetView.EraseAllLabel;
        }

        /// <summary>
        /// The view exposes this value as AnnotationVeilColor, while the configuration calls it
        /// VeilColor.
        /// </summary>
        protected void UpdateVeilColorFromAssetView()
        {
            if (this.AssetView != null)
                this.VeilColor = this.AssetView.AnnotationVeilColor;
        }

        /// <summary>
        /// Both view icons are read before either is assigned. If setting DrawingToolsIcon runs
        /// HandleDrawingToolsIconChanged, that pushes both configuration icons into the view.
        /// Reading the activated icon afterwards would then return the configuration's old value
        /// instead of the view's.
        /// </summary>
        protected void UpdateDrawingToolsIconFromAssetView()
        {
            if (this.AssetView != null)
            {
                var refIcon = this.AssetView.DrawingToolsIcon;
                var refIconActivated = this.AssetView.DrawingToolsIconActivated;
                this.DrawingToolsIcon = refIcon;
                this.DrawingToolsIconActivated = refIconActivated;
            }
        }

        /// <summary>
        /// The configuration-to-view pushes below are likewise skipped while no view is attached.
        /// </summary>
        protected void UpdateEditingModeToAssetView()
        {
            if (AssetView != null)
                AssetView.EditingMode = EditingMode;
        }

        protected void UpdateIsToolActivatedToAssetView()
        {
            if (AssetView != null)
                AssetView.IsToolActivated = IsToolActivated;
        }

        protected void UpdateShowDrawingGridToAssetView()
        {
            if (AssetView != null)
                AssetView.ShowDrawingGrid = ShowDrawingGrid;
        }

        /// <summary>
        /// Besides its hook, this push is used by HandleAssetViewChanged to seed a view that has no
        /// colors.
        /// </summary>
        protected void UpdateAvailableColorsToAssetView()
        {
            if (AssetView != null)
                AssetView.AvailableColors = AvailableColors;
        }

        /// <summary>
        /// Writes ShowAnnotations into the view's ShowDrawingTools, the counterpart of the mapping
        /// described for HandleShowAnnotationsChanged.
        /// </summary>
        protected void UpdateShowAnnotationsToAssetView()
        {
            if (AssetView != null)
                AssetView.ShowDrawingTools = ShowAnnotations;
        }

        /// <summary>
        /// Also used by HandleAssetViewChanged to seed a view that has no stroke list.
        /// </summary>
        protected void UpdateAvailableStrokesToAssetView()
        {
            if (AssetView != null)
                AssetView.AvailableStrokes = AvailableStrokes;
        }

        protected void UpdateStrokeColorToAssetView()
        {
            if (AssetView != null)
                AssetView.StrokeColor = StrokeColor;
        }

        protected void UpdateStrokeWidthToAssetView()
        {
            if (AssetView != null)
                AssetView.StrokeWidth = StrokeWidth;
        }

        protected void UpdateShowDrawingLabelToAssetView()
        {
            if (AssetView != null)
                AssetView.ShowDrawingLabel = ShowDrawingLabel;
        }

        protected void UpdateDrawingLabelToAssetView()
        {
            if (AssetView != null)
                AssetView.DrawingLabel = DrawingLabel;
        }

        protected void UpdateEraseAllLabelToAssetView()
        {
            if (AssetView != null)
                AssetView.EraseAllLabel = EraseAllLabel;
        }

        protected void UpdateVeilColorToAssetView()
        {
            if (AssetView != null)
                AssetView.AnnotationVeilColor = VeilColor;
        }

        /// <summary>
        /// Both icons are written together, whichever of the two changed.
        /// </summary>
        protected void UpdateDrawingToolsIconToAssetView()
        {
            if (AssetView != null)
            {
                AssetView.DrawingToolsIcon = DrawingToolsIcon;
                AssetView.DrawingToolsIconActivated = DrawingToolsIconActivated;
            }
        }

        /// <summary>
        /// Delegates to the view when it is an IFWAbstractViewVM. With no view, or a view of
        /// another type, nothing happens.
        /// </summary>
        public override void TakeSnapshot()
        {
            if (AssetView is IFWAbstractViewVM)
            {
                IFWAbstractViewVM visualSynthesisVM = AssetView as IFWAbstractViewVM;
                visualSynthesisVM.TakeSnapshot();
            }
        }

        /// <summary>
        /// Setting the view to null goes through the setter. It unsubscribes from the current view
        /// and raises both change notifications before the base class is disposed. If no view is
        /// attached, validation stops the setter and nothing is raised.
        /// </summary>
        public override void Dispose()
        {
            AssetView = null;
            base.Dispose();
        }
    }
}
