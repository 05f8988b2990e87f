/*
 * View model for a group collection view that shows its items with either a 2D or a 3D WPF
 * renderer. Choosing the renderer is a two-step chain: IsIn3DMode sets RequestedRenderer, and any
 * change to RequestedRenderer recomputes SelectedRenderer. SelectedRenderer becomes 3D only when
 * 3D is requested and the attached collection's current renderer context is also 3D. Attaching a
 * collection configures its realization settings and subscribes to its renderer context changes,
 * so both values are recomputed whenever that context moves. The class also holds the group's
 * initial size, its clipping flag and per-instance cascading start positions.
 */
using System.ComponentModel;
using SellaNex.Assets.Attributes;
using SellaNex.Assets.Collections;
using SellaNex.Assets.Collections.CollectionViews.Common;
using SellaNex.Assets.Common;
using SellaNex.Assets.Containers.ContainerFamilies;
using SellaNex.Assets.Visuals;
using SellaNex.Attributes;
using SellaNex.Common;
using SellaNex.Events;
using SellaNex.Interfaces;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.Attributes;

namespace SellaNex.Assets.Collections.CollectionViews
{
    [IFWCollectionViewDefinition(Name = "Group", ContainerFamilyType = typeof(IIFWGroupContainerFamily), Renderer = "WPF 2D;WPF 3D")]
    [IFWComposer(DisplayedName = "Group", IsBrowsable = true)]
    public class IFWGroupCollectionViewVM : IFWCollectionViewVM, IIFWRendererSelectorView, IIFWIconable
    {
        /// <summary>
        /// IsIn3DMode starts false, so the first call moves RequestedRenderer from null to "WPF
        /// 2D", and that setter already recomputes SelectedRenderer to "WPF 2D"; the second call
        /// then finds nothing to change.
        /// </summary>
        public IFWGroupCollectionViewVM()
        {
            UpdateRequestedRenderer();
            UpdateSelectedRenderer();
        }

        /// <summary>
        /// Gets the initial position x of the group (60,60)
        /// </summary>
        /// <returns>Cascaded X coordinates</returns>
        public double GetCascadeXPosition()
        {
            // The offset is advanced before it is returned, so the first call yields 70, then 80,
            // 90 and so on; this class never resets the counter.
            m_refCascadeX += 10;
            return m_refCascadeX;
        }

        /// <summary>
        /// Gets the initial position y of the group (60,60)
        /// </summary>
        /// <returns>Cascaded Y coordinates</returns>
        public double GetCascadeYPosition()
        {
            // Y advances on its own counter, so positions come out as (70,70), (80,80) and so on
            // only while X and Y are requested equally often.
            m_refCascadeY += 10;
            return m_refCascadeY;
        }

        /// <summary>
        /// Per-instance cascade counters, both starting at 60 and advanced by 10 on each request.
        /// </summary>
        protected double m_refCascadeX = 60;
        protected double m_refCascadeY = 60;

        protected override void HandleCollectionChanged(IFWCollectionVM refOldValue, IFWCollectionVM refNewValue)
        {
            base.HandleCollectionChanged(refOldValue, refNewValue);

            if (refOldValue != null)
            {
                // Unsubscribing from the outgoing collection stops its context changes from
                // driving this view's renderer after it has been replaced.
                refOldValue.CurrentRendererContextChanged -= OnCollectionCurrentRendererContextChanged;
            }

            if (refNewValue != null)
            {
                // The same realization setup as the effects stack view: realization starts at
                // index 0 with IgnoreVirtualization set.
                refNewValue.FirstRealizedItemIndex = 0;
                refNewValue.MaxRealizedItemsCount = -1;
                refNewValue.HasBeenInitializedByView = true;
                refNewValue.IgnoreVirtualization = true;

                // From now on, each change to the collection's renderer context re-runs both
                // renderer updates.
                refNewValue.CurrentRendererContextChanged += OnCollectionCurrentRendererContextChanged;
            }

            // This runs even when the new collection is null, because the selection depends on the
            // attached collection; with none attached it falls back to "WPF 2D".
            UpdateSelectedRenderer();
        }

        #region IsIn3DMode

        protected bool m_refIsIn3DMode;
        [IFWViewModelInterfaceProperty]
        [IFWComposer(Description = "Indicates that the group offers perspective", DisplayedName = "Is 3D perspective mode on", Category = " ", IsBrowsable = true)]
        public bool IsIn3DMode
        {
            get
            {
                return m_refIsIn3DMode;
            }
            set
            {
                bool refOldValue = m_refIsIn3DMode;

                if (ValidateIsIn3DModeChange(refOldValue, value))
                {
                    m_refIsIn3DMode = value;
                    // The handle hook recomputes RequestedRenderer, and through it
                    // SelectedRenderer, before PropertyChanged is sent, so listeners already see
                    // the updated renderer values.
                    HandleIsIn3DModeChanged(refOldValue, m_refIsIn3DMode);
                    NotifyPropertyChanged("IsIn3DMode");
                    RaiseIsIn3DModeChanged(refOldValue, m_refIsIn3DMode);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<bool> IsIn3DModeChanged;

        protected void RaiseIsIn3DModeChanged(bool refOldValue, bool refNewValue)
        {
            if (IsIn3DModeChanged != null)
            {
                IsIn3DModeChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        protected virtual bool ValidateIsIn3DModeChange(bool refOldValue, bool refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        #endregion

        #region RequestedRenderer (IIFWRendererSelectorView)

        private string m_strRequestedRenderer;

        public string RequestedRenderer
        {
            get
            {
                return m_strRequestedRenderer;
            }
            set
            {
                string refOldValue = m_strRequestedRenderer;

                // Unlike the other properties in this class there is no validate hook and no
                // NotifyPropertyChanged; only the typed event is raised, and by then
                // HandleRequestedRendererChanged has already updated SelectedRenderer.
                if (m_strRequestedRenderer != value)
                {
                    m_strRequestedRenderer = value;
                    HandleRequestedRendererChanged(refOldValue, m_strRequestedRenderer);

                    if (this.RequestedRendererChanged != null)
                    {
                        this.RequestedRendererChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, m_strRequestedRenderer));
                    }
                }
            }
        }

        public event IFWPropertyChangedEventHandler<string> RequestedRendererChanged;

        #endregion

        #region SelectedRenderer (IIFWRendererSelectorView)

        private string m_strSelectedRenderer;

        public string SelectedRenderer
        {
            get
            {
                return m_strSelectedRenderer;
            }
            set
            {
                string refOldValue = m_strSelectedRenderer;

                // SelectedRenderer is the end of the chain: it has no handle hook and triggers
                // nothing else in this class, only its own typed event.
                if (m_strSelectedRenderer != value)
                {
                    m_strSelectedRenderer = value;

                    if (this.SelectedRendererChanged != null)
                    {
                        this.SelectedRendererChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, m_strSelectedRenderer));
                    }
                }
            }
        }

        public event IFWPropertyChangedEventHandler<string> SelectedRendererChanged;

        #endregion

        protected virtual void HandleIsIn3DModeChanged(bool refOldValue, bool refNewValue)
        {
            UpdateRequestedRenderer();
        }

        protected virtual void HandleRequestedRendererChanged(string refOldValue, string refNewValue)
        {
            UpdateSelectedRenderer();
        }

        protected virtual void UpdateRequestedRenderer()
        {
            // RequestedRenderer depends only on IsIn3DMode: true gives "WPF 3D" and false gives
            // "WPF 2D".
            if (this.IsIn3DMode)
            {
                this.RequestedRenderer = "WPF 3D";
            }
            else
            {
                this.RequestedRenderer = "WPF 2D";
            }
        }

        protected virtual void UpdateSelectedRenderer()
        {
            // Example: with IsIn3DMode true the request is "WPF 3D", but if no collection is
            // attached, or its context is null or "WPF 2D", the selection stays "WPF 2D" until the
            // context becomes "WPF 3D".
            if (RequestedRenderer == "WPF 3D" &&
                this.Collection != null &&
                Collection.CurrentRendererContext != null &&
                Collection.CurrentRendererContext == "WPF 3D")
            {
                this.SelectedRenderer = "WPF 3D";
            }
            else
            {
                this.SelectedRenderer = "WPF 2D";
            }
        }

        /// <summary>
        /// Raised by the attached collection. Unless a subclass overrides it, the first call
        /// changes nothing because the request depends only on IsIn3DMode; the second call rereads
        /// the new context.
        /// </summary>
        protected void OnCollectionCurrentRendererContextChanged(object sender, IFWPropertyChangedEventArgs<string> args)
        {
            UpdateRequestedRenderer();
            UpdateSelectedRenderer();
        }

        public virtual IFWIcon Icon
        {
            // Returns the shared group icon from IFWCollectionIcons on every read, so there is no
            // per-instance icon state.
            get { return IFWCollectionIcons.Group; }
        }

        #region IFWGroupCollectionViewVM title

        /// <summary>
        /// The default size is 700 wide by 466.66 high, close to a 3:2 ratio (700 / 1.5 ≈ 466.67).
        /// </summary>
        protected double m_refInitialWidth = 700;

        [IFWComposer(Description = "Indicates ...", DisplayedName = " ", Category = " ", IsBrowsable = false)]
        [IFWViewModelInterfaceProperty]
        public double InitialWidth
        {
            get
            {
                return m_refInitialWidth;
            }
            set
            {
                double refOldValue = m_refInitialWidth;

                // Same sequence as the other properties: validate, store, handle hook,
                // PropertyChanged, then the typed event.
                if (this.ValidateInitialWidthChange(refOldValue, value))
                {
                    this.m_refInitialWidth = value;
                    this.HandleInitialWidthChanged(refOldValue, this.m_refInitialWidth);
                    NotifyPropertyChanged("InitialWidth");
                    RaiseInitialWidthChanged(refOldValue, m_refInitialWidth);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<double> InitialWidthChanged;

        protected void RaiseInitialWidthChanged(double refOldValue, double refNewValue)
        {
            if (InitialWidthChanged != null)
            {
                InitialWidthChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
            }
        }

        protected virtual bool ValidateInitialWidthChange(double refOldValue, double refRequestedValue)
        {
            // Exact double comparison: any different value is accepted, however small the gap, and
            // because NaN never equals itself, assigning NaN always passes.
            return (refOldValue != refRequestedValue);
        }

        protected virtual void HandleInitialWidthChanged(double refOldValue, double refNewValue)
        {
        }

        protected double m_refInitialHeight = 466.66;

        [IFWViewModelInterfaceProperty]
        [IFWComposer(Description = "Indicates ...", DisplayedName = " ", Category = " ", IsBrowsable = false)]
        public double InitialHeight
        {
            get
            {
                return m_refInitialHeight;
            }
            set
            {
                double refOldValue = m_refInitialHeight;

                if (this.ValidateInitialHeightChange(refOldValue, value))
                {
                    // Height follows the same pattern as width, and the two are validated and
                    // notified independently, with nothing keeping their ratio fixed.
                    this.m_refInitialHeight = value;
                    this.HandleInitialHeightChanged(refOldValue, this.m_refInitialHeight);
                    NotifyPropertyChanged("InitialHeight");
                    RaiseInitialHeightChanged(refOldValue, m_refInitialHeight);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<double> InitialHeightChanged;

        protected void RaiseInitialHeightChanged(double refOldValue, double refNewValue)
        {
            if (InitialHeightChanged != null)
            {
                InitialHeightChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
            }
        }

        protected virtual bool ValidateInitialHeightChange(double refOldValue, double refRequestedValue)
        {
            return (refOldValue != refRequestedValue);
        }

        protected virtual void HandleInitialHeightChanged(double refOldValue, double refNewValue)
        {
        }

        #endregion

        #region IFWGroupCollectionViewVM behaviors

        /// <summary>
        /// Clipping is on by default.
        /// </summary>
        protected bool m_refClipItems = true;

        [IFWComposer(Description = "Indicates if the items in the group are clipped to the bounds or not", DisplayedName = " ", Category = " ", IsBrowsable = false)]
        [IFWViewModelInterfaceProperty]
        public bool ClipItems
        {
            get
            {
                return m_refClipItems;
            }
            set
            {
                bool refOldValue = m_refClipItems;

                // The default validation accepts only a real toggle, so setting the current value
                // again raises neither PropertyChanged nor ClipItemsChanged.
                if (this.ValidateClipItemsChange(refOldValue, value))
                {
                    this.m_refClipItems = value;
                    this.HandleClipItemsChanged(refOldValue, this.m_refClipItems);
                    NotifyPropertyChanged("ClipItems");
                    RaiseClipItemsChanged(refOldValue, m_refClipItems);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<bool> ClipItemsChanged;

        protected void RaiseClipItemsChanged(bool refOldValue, bool refNewValue)
        {
            if (ClipItemsChanged != null)
            {
                ClipItemsChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        protected virtual bool ValidateClipItemsChange(bool refOldValue, bool refRequestedValue)
        {
            return (refOldValue != refRequestedValue);
        }

        /// <summary>
        /// Empty by default; it is the override point for reacting to a clipping change before any
        /// notification goes out.
        /// </summary>
        protected virtual void HandleClipItemsChanged(bool refOldValue, bool refNewValue)
        {
        }

        #endregion
    }
}
