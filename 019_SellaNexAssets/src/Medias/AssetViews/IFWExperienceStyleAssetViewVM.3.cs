using System;
using SellaNex.Attributes;
using SellaNex.Assets.Attributes;
using SellaNex.Assets.AssetViews;
using SellaNex.Assets.Contracts.Medias;
using SellaNex.Assets.Features.AssetViews;
using SellaNex.Common;
using ViewModel = SellaNex.MVVM.ViewModel;
using Reflection = SellaNex.SystemCore.Reflection;

namespace SellaNex.Assets.Medias.AssetViews
{
    public partial class IFWExperienceStyleAssetViewVM : IFWAssetViewVM<IIFWExperienceStyleAssetContract>, IIFWControlsBarAssetView, IIFWAnnotateConfigurableAssetView, IIFWToolAssetView
    {
        #region Properties

        /// <summary>
        /// Every icon setter follows the same order: validate, store, run the change hook, raise
        /// PropertyChanged, then raise the typed event. The hook runs before any notification, so
        /// state it derives is already current when bindings and event handlers read it.
        /// </summary>
        [IFWComposer(Description = "Indicates the icon of the large brush", 
                DisplayedName = "Large brush",
                Category = "Tools", SubCategory = "Drawing tools",
                Role = Reflection.IFWComposerResourceRole.Picture,
                IsBrowsable = true)]
        [ViewModel.Attributes.IFWViewModelInterfaceProperty()]
        public Uri AnnotationBrushLargeIcon
        {
            get { return m_refAnnotationBrushLargeIcon; }
            set
            {
                // The old value is captured before the field is overwritten, so the hook and both
                // notifications get the real previous value.
                Uri refOldValue = m_refAnnotationBrushLargeIcon;

                // The change is dropped, with no hook and no notifications, when validation
                // returns false. Overriding the check can widen or narrow which assignments count
                // as changes.
                if (this.ValidateAnnotationBrushLargeIconChange(refOldValue, value))
                {
                    m_refAnnotationBrushLargeIcon = value;

                    // The hook gets the stored field rather than the raw argument, so it sees
                    // exactly what the getter now returns.
                    this.HandleAnnotationBrushLargeIconChanged(refOldValue, m_refAnnotationBrushLargeIcon);
                    this.NotifyPropertyChanged("AnnotationBrushLargeIcon");

                    this.RaiseAnnotationBrushLargeIconChanged(refOldValue, m_refAnnotationBrushLargeIcon);
                }
            }
        }
        /// <summary>
        /// Handlers receive both the old and the new Uri. Either may be null, because null is
        /// accepted as an icon value.
        /// </summary>
        public event ViewModel.IFWPropertyChangedEventHandler<Uri> AnnotationBrushLargeIconChanged;
        protected void RaiseAnnotationBrushLargeIconChanged(Uri refOldValue, Uri refNewValue)
        {
            // The event is null when nobody has subscribed, so it is only invoked when a handler
            // exists.
            if (this.AnnotationBrushLargeIconChanged != null)
            {
                this.AnnotationBrushLargeIconChanged(this, new ViewModel.IFWPropertyChangedEventArgs<Uri>(refOldValue, refNewValue));
            }
        }
        /// <summary>
        /// Uri overloads !=, so two distinct Uri instances that compare equal count as no change.
        /// Null to null is also no change, while null to a Uri, or a Uri to null, goes through.
        /// </summary>
        protected virtual bool ValidateAnnotationBrushLargeIconChange(Uri refOldValue, Uri refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }
        /// <summary>
        /// Each of the drawing tool icons calls the same refresh here. Changing any one icon
        /// rebuilds the icon set for all the drawing tools, not just the one that changed.
        /// </summary>
        protected virtual void HandleAnnotationBrushLargeIconChanged(Uri refOldValue, Uri refNewValue)
        {
            this.UpdateDrawingToolsIcons();
        }

        /// <summary>
        /// This is the selected-state counterpart of AnnotationBrushLargeIcon. It follows the same
        /// setter order and the same equality rule.
        /// </summary>
        [ViewModel.Attributes.IFWViewModelInterfaceProperty()]
        [IFWComposer(Description = "Indicates the icon of the large brush when it's selected",
                DisplayedName = "Selected large brush",
                Category = "Tools", SubCategory = "Drawing tools",
                Role = Reflection.IFWComposerResourceRole.Picture,
                IsBrowsable = true)]
        public Uri AnnotationBrushLargeIconSelected
        {
            get { return m_refAnnotationBrushLargeIconSelected; }
            set
            {
                Uri refOldValue = m_refAnnotationBrushLargeIconSelected;

                if (this.ValidateAnnotationBrushLargeIconSelectedChange(refOldValue, value))
                {
                    m_refAnnotationBrushLargeIconSelected = value;

                    this.HandleAnnotationBrushLargeIconSelectedChanged(refOldValue, m_refAnnotationBrushLargeIconSelected);
                    this.NotifyPropertyChanged("AnnotationBrushLargeIconSelected");

                    this.RaiseAnnotationBrushLargeIconSelectedChanged(refOldValue, m_refAnnotationBrushLargeIconSelected);
                }
            }
        }
        public event ViewModel.IFWPropertyChangedEventHandler<Uri> AnnotationBrushLargeIconSelectedChanged;
        protected void RaiseAnnotationBrushLargeIconSelectedChanged(Uri refOldValue, Uri refNewValue)
        {
            if (this.AnnotationBrushLargeIconSelectedChanged != null)
            {
                this.AnnotationBrushLargeIconSelectedChanged(this, new ViewModel.IFWPropertyChangedEventArgs<Uri>(refOldValue, refNewValue));
            }
        }
        protected virtual bool ValidateAnnotationBrushLargeIconSelectedChange(Uri refOldValue, Uri refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }
        /// <summary>
        /// Changing a selected-state icon uses the same full refresh as a normal-state icon.
        /// </summary>
        protected virtual void HandleAnnotationBrushLargeIconSelectedChanged(Uri refOldValue, Uri refNewValue)
        {
            this.UpdateDrawingToolsIcons();
        }

        /// <summary>
        /// This is the normal-state eraser icon. It is paired with AnnotationEraserIconSelected,
        /// and both feed the shared drawing tools icon refresh.
        /// </summary>
        [IFWComposer(Description = "Indicates the icon of the eraser",
                DisplayedName = "Eraser",
                Category = "Tools", SubCategory = "Drawing tools",
                Role = Reflection.IFWComposerResourceRole.Picture,
                IsBrowsable = true)]
        [ViewModel.Attributes.IFWViewModelInterfaceProperty()]
        public Uri AnnotationEraserIcon
        {
            get { return m_refAnnotationEraserIcon; }
            set
            {
                Uri refOldValue = m_refAnnotationEraserIcon;

                if (this.ValidateAnnotationEraserIconChange(refOldValue, value))
                {
                    m_refAnnotationEraserIcon = value;

                    this.HandleAnnotationEraserIconChanged(refOldValue, m_refAnnotationEraserIcon);
                    this.NotifyPropertyChanged("AnnotationEraserIcon");

                    this.RaiseAnnotationEraserIconChanged(refOldValue, m_refAnnotationEraserIcon);
                }
            }
        }
        public event ViewModel.IFWPropertyChangedEventHandler<Uri> AnnotationEraserIconChanged;
        protected void RaiseAnnotationEraserIconChanged(Uri refOldValue, Uri refNewValue)
        {
            if (this.AnnotationEraserIconChanged != null)
            {
                this.AnnotationEraserIconChanged(this, new ViewModel.IFWPropertyChangedEventArgs<Uri>(refOldValue, refNewValue));
            }
        }
        protected virtual bool ValidateAnnotationEraserIconChange(Uri refOldValue, Uri refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }
        protected virtual void HandleAnnotationEraserIconChanged(Uri refOldValue, Uri refNewValue)
        {
            this.UpdateDrawingToolsIcons();
        }

        [IFWComposer(Description = "Indicates the icon of the eraser when it's selected",
                DisplayedName = "Selected eraser",
                Category = "Tools", SubCategory = "Drawing tools",
                Role = Reflection.IFWComposerResourceRole.Picture,
                IsBrowsable = true)]
        [ViewModel.Attributes.IFWViewModelInterfaceProperty()]
        public Uri AnnotationEraserIconSelected
        {
            get { return m_refAnnotationEraserIconSelected; }
            set
            {
                Uri refOldValue = m_refAnnotationEraserIconSelected;

                if (this.ValidateAnnotationEraserIconSelectedChange(refOldValue, value))
                {
                    m_refAnnotationEraserIconSelected = value;

                    this.HandleAnnotationEraserIconSelectedChanged(refOldValue, m_refAnnotationEraserIconSelected);
                    this.NotifyPropertyChanged("AnnotationEraserIconSelected");

                    this.RaiseAnnotationEraserIconSelectedChanged(refOldValue, m_refAnnotationEraserIconSelected);
                }
            }
        }
        public event ViewModel.IFWPropertyChangedEventHandler<Uri> AnnotationEraserIconSelectedChanged;
        protected void RaiseAnnotationEraserIconSelectedChanged(Uri refOldValue, Uri refNewValue)
        {
            if (this.AnnotationEraserIconSelectedChanged != null)
            {
                this.AnnotationEraserIconSelectedChanged(this, new ViewModel.IFWPropertyChangedEventArgs<Uri>(refOldValue, refNewValue));
            }
        }
        protected virtual bool ValidateAnnotationEraserIconSelectedChange(Uri refOldValue, Uri refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }
        protected virtual void HandleAnnotationEraserIconSelectedChanged(Uri refOldValue, Uri refNewValue)
        {
            this.UpdateDrawingToolsIcons();
        }

        /// <summary>
        /// The clear-all icon has a single state and no selected variant. It still triggers the
        /// shared drawing tools icon refresh.
        /// </summary>
        [IFWComposer(Description = "Indicates the icon of wiping everything",
                DisplayedName = "Clear all",
                Category = "Tools", SubCategory = "Drawing tools",
                Role = Reflection.IFWComposerResourceRole.Picture,
                IsBrowsable = true)]
        [ViewModel.Attributes.IFWViewModelInterfaceProperty()]
        public Uri AnnotationWipeIcon
        {
            get { return m_refAnnotationWipeIcon; }
            set
            {
                Uri refOldValue = m_refAnnotationWipeIcon;

                if (this.ValidateAnnotationWipeIconChange(refOldValue, value))
                {
                    m_refAnnotationWipeIcon = value;

                    this.HandleAnnotationWipeIconChanged(refOldValue, m_refAnnotationWipeIcon);
                    this.NotifyPropertyChanged("AnnotationWipeIcon");

                    this.RaiseAnnotationWipeIconChanged(refOldValue, m_refAnnotationWipeIcon);
                }
            }
        }
        public event ViewModel.IFWPropertyChangedEventHandler<Uri> AnnotationWipeIconChanged;
        protected void RaiseAnnotationWipeIconChanged(Uri refOldValue, Uri refNewValue)
        {
            if (this.AnnotationWipeIconChanged != null)
            {
                this.AnnotationWipeIconChanged(this, new ViewModel.IFWPropertyChangedEventArgs<Uri>(refOldValue, refNewValue));
            }
        }
        protected virtual bool ValidateAnnotationWipeIconChange(Uri refOldValue, Uri refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }
        protected virtual void HandleAnnotationWipeIconChanged(Uri refOldValue, Uri refNewValue)
        {
            this.UpdateDrawingToolsIcons();
        }

        /// <summary>
        /// The snapshot icon has a single state, like the clear-all icon.
        /// </summary>
        [IFWComposer(Description = "Indicates the icon of taking a snapshot",
               DisplayedName = "Snapshot",
               Category = "Tools", SubCategory = "Drawing tools",
               Role = Reflection.IFWComposerResourceRole.Picture,
               IsBrowsable = true)]
        [ViewModel.Attributes.IFWViewModelInterfaceProperty()]
        public Uri AnnotationTakeSnapshotIcon
        {
            get { return m_refAnnotationTakeSnapshotIcon; }
            set
            {
                Uri refOldValue = m_refAnnotationTakeSnapshotIcon;

                if (this.ValidateAnnotationTakeSnapshotIconChange(refOldValue, value))
                {
                    m_refAnnotationTakeSnapshotIcon = value;

                    this.HandleAnnotationTakeSnapshotIconChanged(refOldValue, m_refAnnotationTakeSnapshotIcon);
                    this.NotifyPropertyChanged("AnnotationTakeSnapshotIcon");

                    this.RaiseAnnotationTakeSnapshotIconChanged(refOldValue, m_refAnnotationTakeSnapshotIcon);
                }
            }
        }
        public event ViewModel.IFWPropertyChangedEventHandler<Uri> AnnotationTakeSnapshotIconChanged;
        protected void RaiseAnnotationTakeSnapshotIconChanged(Uri refOldValue, Uri refNewValue)
        {
            if (this.AnnotationTakeSnapshotIconChanged != null)
            {
                this.AnnotationTakeSnapshotIconChanged(this, new ViewModel.IFWPropertyChangedEventArgs<Uri>(refOldValue, refNewValue));
            }
        }
        protected virtual bool ValidateAnnotationTakeSnapshotIconChange(Uri refOldValue, Uri refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }
        protected virtual void HandleAnnotationTakeSnapshotIconChanged(Uri refOldValue, Uri refNewValue)
        {
            this.UpdateDrawingToolsIcons();
        }

        /// <summary>
        /// This property is hidden from the composer (IsBrowsable = false), so only code sets it.
        /// It has no overridable validate or handle hook. The plain inequality check is the only
        /// filter, and the notifications run straight after the store.
        /// </summary>
        [ViewModel.Attributes.IFWViewModelInterfaceProperty()]
        [IFWComposer(DisplayedName = "Show tool buttons", IsBrowsable = false)]
        public bool ShowToolButtons
        {
            get { return m_refShowToolButtons; }
            set
            {
                bool refOldValue = m_refShowToolButtons;

                // Setting the current value again leaves the field as it is and raises nothing.
                if (m_refShowToolButtons != value)
                {
                    m_refShowToolButtons = value;

                    this.NotifyPropertyChanged("ShowToolButtons");
                    this.RaiseShowToolButtonsChanged(refOldValue, m_refShowToolButtons);
                }
            }
        }
        public event ViewModel.IFWPropertyChangedEventHandler<bool> ShowToolButtonsChanged;
        protected void RaiseShowToolButtonsChanged(bool refOldValue, bool refNewValue)
        {
            if (this.ShowToolButtonsChanged != null)
            {
                this.ShowToolButtonsChanged(this, new ViewModel.IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Unlike the other properties, this setter has no equality check. Every assignment,
        /// including one that repeats the current value, runs the hook and raises both
        /// PropertyChanged and ShowDrawingToolsChanged. Subscribers must therefore tolerate events
        /// where the old and new values are equal.
        /// </summary>
        [IFWComposer(DisplayedName = "Show drawing tools", IsBrowsable = true, Category = "Tools", SubCategory = "Drawing tools")]
        [ViewModel.Attributes.IFWViewModelInterfaceProperty()]
        public virtual bool ShowDrawingTools
        {
            get { return m_refShowDrawingTools; }
            set
            {
                bool refOldValue = m_refShowDrawingTools;

                // The value is stored before the hook runs, so an override that reads
                // ShowDrawingTools already sees the new value.
                m_refShowDrawingTools = value;

                // Subclasses react to the new visibility through this hook. It runs before the
                // notifications, matching the order used by the other setters.
                this.HandleShowAnnotateButtonChanged(refOldValue, m_refShowDrawingTools);

                this.NotifyPropertyChanged("ShowDrawingTools");
                this.RaiseShowAnnotateButtonChanged(refOldValue, m_refShowDrawingTools);
            }
        }
        public event ViewModel.IFWPropertyChangedEventHandler<bool> ShowDrawingToolsChanged;
        /// <summary>
        /// This method raises ShowDrawingToolsChanged despite its name.
        /// </summary>
        protected void RaiseShowAnnotateButtonChanged(bool refOldValue, bool refNewValue)
        {
            if (this.ShowDrawingToolsChanged != null)
            {
                this.ShowDrawingToolsChanged(this, new ViewModel.IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }
        /// <summary>
        /// The default does nothing. Overrides run inside the setter on every assignment, including
        /// repeated values.
        /// </summary>
        protected virtual void HandleShowAnnotateButtonChanged(bool refOldValue, bool refNewValue)
        {

        }

        /// <summary>
        /// The composer lists this under Tools &gt; Drawing tools. Family is a single space rather
        /// than empty.
        /// </summary>
        [IFWComposer(Category = "Tools", SubCategory = "Drawing tools", Family = " ", DisplayedName = "Available colors", Description = "Available colors.", IsBrowsable = true)]
        [ViewModel.Attributes.IFWViewModelInterfaceProperty()]
        public IFWColorCollection AvailableColors
        {
            get { return m_refAvailableColors; }
            // Only replacing the whole collection goes through this setter. Adding or removing
            // colors inside the existing instance does not call it.
            set
            {
                IFWColorCollection refOldValue = m_refAvailableColors;

                if (this.ValidateAvailableColorsChange(refOldValue, value))
                {
                    m_refAvailableColors = value;

                    this.HandleAvailableColorsChanged(refOldValue, m_refAvailableColors);
                    this.NotifyPropertyChanged("AvailableColors");

                    this.RaiseAvailableColorsChanged(refOldValue, m_refAvailableColors);
                }
            }
        }
        public event ViewModel.IFWPropertyChangedEventHandler<IFWColorCollection> AvailableColorsChanged;
        protected void RaiseAvailableColorsChanged(IFWColorCollection refOldValue, IFWColorCollection refNewValue)
        {
            if (this.AvailableColorsChanged != null)
            {
                this.AvailableColorsChanged(this, new ViewModel.IFWPropertyChangedEventArgs<IFWColorCollection>(refOldValue, refNewValue));
            }
        }
        protected virtual bool ValidateAvailableColorsChange(IFWColorCollection refOldValue, IFWColorCollection refRequestedValue)
        {
            // If IFWColorCollection defines no != operator, this is a reference comparison. In
            // that case, assigning the same instance does nothing, while a new instance with
            // identical contents counts as a change.
            return refOldValue != refRequestedValue;
        }
        /// <summary>
        /// The default does nothing. Overrides get the previous collection, which may be null on
        /// first assignment.
        /// </summary>
        protected virtual void HandleAvailableColorsChanged(IFWColorCollection refOldValue, IFWColorCollection refNewValue)
        {

        }

        /// <summary>
        /// Stroke widths follow the same replace-the-whole-collection rule as AvailableColors. Only
        /// assigning a different instance goes through the hook and the notifications.
        /// </summary>
        [IFWComposer(Category = "Tools", SubCategory = "Drawing tools", Family = " ", DisplayedName = "Available widths", Description = "Available widths.", IsBrowsable = true)]
        [ViewModel.Attributes.IFWViewModelInterfaceProperty()]
        public IFWStrokeInfoCollection AvailableStrokes
        {
            get { return m_refAvailableStrokes; }
            set
            {
                IFWStrokeInfoCollection refOldValue = m_refAvailableStrokes;

                // As with the colors, only a collection that compares unequal to the current one
                // is stored and announced.
                if (this.ValidateAvailableStrokesChange(refOldValue, value))
                {
                    m_refAvailableStrokes = value;

                    this.HandleAvailableStrokesChanged(refOldValue, m_refAvailableStrokes);
                    this.NotifyPropertyChanged("AvailableStrokes");

                    this.RaiseAvailableStrokesChanged(refOldValue, m_refAvailableStrokes);
                }
            }
        }

        #endregion
    }
}
