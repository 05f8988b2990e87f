/*
 * A WPF templated control shows a collection of visual models as a thumbnail list plus one larger
 * rendering of the item at CurrentMediaIndex. Changes to Visuals, CurrentMediaIndex,
 * ServicesLocator and ShowIcons, and to the collection's contents, all lead to UpdateControls,
 * which pushes the current state into the two template parts. A selection in the thumbnail list
 * flows back by setting CurrentMediaIndex. The part fields stay null until OnApplyTemplate runs,
 * so before that UpdateControls changes nothing. A guard flag stops the list's own
 * SelectionChanged events, raised while UpdateControls writes to it, from writing back into
 * CurrentMediaIndex.
 */
using SellaNex.Assets.Containers;
using SellaNex.Assets.Containers.Containers;
using SellaNex.Helpers;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.ServicesLocator.Interfaces.Logger;
using SellaNex.DataModel.Attributes;
using SellaNex.SystemCore;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;

namespace SellaNex.Assets.Medias.Controls.DataModel
{

    /// <summary>
    /// Only a missing PART_SelectedVisual is logged; the thumbnail list part is optional and every
    /// use of it is null-checked.
    /// </summary>
    [TemplatePart(Name = "PART_SelectedVisual", Type = typeof(IFWVisualModelRendererControl))]
    [TemplatePart(Name = "PART_VisualThumbnailsList", Type = typeof(IFWVisualModelThumbnailsList))]
    public class IFWVisualModelsCollectionViewerControl : Control
    {

        #region Private fields

        /// <summary>
        /// Created anew on each OnApplyTemplate and handed to the renderer as its
        /// ContainerInterface; its ContainerContentRelation follows IsCurrentMediaInteractive.
        /// </summary>
        protected IFWDefaultContainerVM m_refSelectedItemContainerVM;
        /// <summary>
        /// True only while UpdateControls writes to the thumbnail list, so selection events it
        /// causes are not read as user choices.
        /// </summary>
        protected bool m_bIgnoreListboxSelectionChanges;

        /// <summary>
        /// Both stay null if the template lacks the part or it has another type, because
        /// GetTemplateChild results are cast with as.
        /// </summary>
        protected IFWVisualModelThumbnailsList m_refPARTVisualThumbnailsList;
        protected IFWVisualModelRendererControl m_refPARTSelectedVisualControl;

        #endregion

        #region Dependency properties

        /// <summary>
        /// Defaults to null, in which case the list gets no items and the renderer is cleared.
        /// </summary>
        public static readonly DependencyProperty VisualsProperty =
            DependencyProperty.Register(
                "Visuals",
                typeof(IFWObservableCollection<IFWVisualModel>),
                typeof(IFWVisualModelsCollectionViewerControl),
                new FrameworkPropertyMetadata(
                    null,
                    OnVisualsChanged));

        public IFWObservableCollection<IFWVisualModel> Visuals
        {
            get { return (IFWObservableCollection<IFWVisualModel>)GetValue(VisualsProperty); }
            set { SetValue(VisualsProperty, value); }
        }

        /// <summary />
        static void OnVisualsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The new value is read back from the property rather than taken from the event args.
            var coll = (IFWVisualModelsCollectionViewerControl)d;
            var oldValue = (IFWObservableCollection<IFWVisualModel>)e.OldValue;
            var newValue = coll.Visuals;
            coll.OnVisualsChanged(oldValue, newValue);
        }

        /// <summary />
        protected virtual void OnVisualsChanged(IFWObservableCollection<IFWVisualModel> oldVisuals, IFWObservableCollection<IFWVisualModel> newVisuals)
        {
            // Unsubscribing from a replaced collection keeps its later changes from updating this
            // control.
            if (oldVisuals != null)
            {
                oldVisuals.CollectionChanged -= OnVisualCollectionChanged;
            }
            if (newVisuals != null)
            {
                newVisuals.CollectionChanged += OnVisualCollectionChanged;
            }
            UpdateControls();
        }

        /// <summary>
        /// Defaults to 0; the coerce callback runs on every set, so the stored value is never
        /// negative.
        /// </summary>
        public static readonly DependencyProperty CurrentMediaIndexProperty =
            DependencyProperty.Register(
                "CurrentMediaIndex",
                typeof(int),
                typeof(IFWVisualModelsCollectionViewerControl),
                new FrameworkPropertyMetadata(
                    0,
                    OnCurrentMediaIndexChanged,
                    CoerceCurrentMediaIndex));

        public int CurrentMediaIndex
        {
            get { return (int)GetValue(CurrentMediaIndexProperty); }
            set { SetValue(CurrentMediaIndexProperty, value); }
        }

        /// <summary />
        static void OnCurrentMediaIndexChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var coll = (IFWVisualModelsCollectionViewerControl)d;
            var oldValue = (int)e.OldValue;
            var newValue = coll.CurrentMediaIndex;
            coll.OnCurrentMediaIndexChanged(oldValue, newValue);
        }

        /// <summary />
        protected virtual void OnCurrentMediaIndexChanged(int oldCurrentMediaIndex, int newCurrentMediaIndex)
        {
            // No upper bound is enforced here; UpdateControls clears the renderer when the index
            // is past the end.
            UpdateControls();
        }

        /// <summary />
        static object CoerceCurrentMediaIndex(DependencyObject d, object value)
        {
            // Negative values become 0, so an index of -1 is stored as 0 and the first visual is
            // shown. If the value was already 0, the change callback does not run.
            var coll = (IFWVisualModelsCollectionViewerControl)d;

            // ensure that the current index of the current media is not negative
            return System.Math.Max((int)value, 0);
        }

        /// <summary>
        /// Affects only how the selected visual sits in its container, not which visual is shown.
        /// </summary>
        public static readonly DependencyProperty IsCurrentMediaInteractiveProperty =
            DependencyProperty.Register(
                "IsCurrentMediaInteractive",
                typeof(bool),
                typeof(IFWVisualModelsCollectionViewerControl),
                new FrameworkPropertyMetadata(
                    false,
                    OnIsCurrentMediaInteractiveChanged));

        public bool IsCurrentMediaInteractive
        {
            get { return (bool)GetValue(IsCurrentMediaInteractiveProperty); }
            set { SetValue(IsCurrentMediaInteractiveProperty, value); }
        }

        /// <summary />
        static void OnIsCurrentMediaInteractiveChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var coll = (IFWVisualModelsCollectionViewerControl)d;
            var oldValue = (bool)e.OldValue;
            var newValue = coll.IsCurrentMediaInteractive;
            coll.OnIsCurrentMediaInteractiveChanged(oldValue, newValue);
        }

        /// <summary />
        protected virtual void OnIsCurrentMediaInteractiveChanged(bool oldIsCurrentMediaInteractive, bool newIsCurrentMediaInteractive)
        {
            // The renderer already holds this same container VM, so changing its relation is
            // enough and UpdateControls is not re-run.
            UpdateSelectedItemContainerContentRelation();
        }

        /// <summary>
        /// Forwarded to both parts and used as the logger in OnApplyTemplate; the renderer receives
        /// it only while a valid visual is selected.
        /// </summary>
        public static readonly DependencyProperty ServicesLocatorProperty =
            DependencyProperty.Register(
                "ServicesLocator",
                typeof(IIFWServicesLocator),
                typeof(IFWVisualModelsCollectionViewerControl),
                new FrameworkPropertyMetadata(
                    null,
                    FrameworkPropertyMetadataOptions.None,
                    OnServicesLocatorChanged));

        public IIFWServicesLocator ServicesLocator
        {
            get { return (IIFWServicesLocator)GetValue(ServicesLocatorProperty); }
            set { SetValue(ServicesLocatorProperty, value); }
        }

        /// <summary />
        static void OnServicesLocatorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var coll = (IFWVisualModelsCollectionViewerControl)d;
            var oldValue = (IIFWServicesLocator)e.OldValue;
            var newValue = coll.ServicesLocator;
            coll.OnServicesLocatorChanged(oldValue, newValue);
        }

        /// <summary />
        protected virtual void OnServicesLocatorChanged(IIFWServicesLocator oldServicesLocator, IIFWServicesLocator newServicesLocator)
        {
            UpdateControls();
        }

        /// <summary>
        /// Forwarded only to the thumbnail list.
        /// </summary>
        public static readonly DependencyProperty ShowIconsProperty =
            DependencyProperty.Register(
                "ShowIcons",
                typeof(bool),
                typeof(IFWVisualModelsCollectionViewerControl),
                new FrameworkPropertyMetadata(
                    false,
                    OnShowIconsChanged));

        public bool ShowIcons
        {
            get { return (bool)GetValue(ShowIconsProperty); }
            set { SetValue(ShowIconsProperty, value); }
        }

        /// <summary />
        private static void OnShowIconsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var coll = (IFWVisualModelsCollectionViewerControl)d;
            var oldValue = (bool)e.OldValue;
            var newValue = coll.ShowIcons;
            coll.OnShowIconsChanged(oldValue, newValue);
        }

        /// <summary />
        protected virtual void OnShowIconsChanged(bool oldShowIcons, bool newShowIcons)
        {
            UpdateControls();
        }

        #endregion

        #region Constructors

        /// <summary />
        static IFWVisualModelsCollectionViewerControl()
        {
            // Makes the control look up its default style by its own type rather than by
            // Control's.
            DefaultStyleKeyProperty.OverrideMetadata(
                typeof(IFWVisualModelsCollectionViewerControl),
                new FrameworkPropertyMetadata(typeof(IFWVisualModelsCollectionViewerControl)));
        }

        /// <summary />
        public IFWVisualModelsCollectionViewerControl()
        {
            // Subscribed for the control's lifetime and never removed.
            this.IsVisibleChanged += OnIsVisibleChanged;
        }

        #endregion

        #region Control methods

        /// <summary />
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // The template can be applied again, so the previous list loses its items and its
            // handler before the fields point at the new parts.
            UnbindFromParts();

            // retrieve the controls of the control template
            m_refPARTVisualThumbnailsList = this.GetTemplateChild("PART_VisualThumbnailsList") as IFWVisualModelThumbnailsList;
            m_refPARTSelectedVisualControl = this.GetTemplateChild("PART_SelectedVisual") as IFWVisualModelRendererControl;

            // check if parts are defined
            if (m_refPARTSelectedVisualControl == null)
            {
                // Logging does not stop the method; without a renderer, UpdateControls only
                // updates the list.
                IFWLoggerHelper.WriteErrorEntry(this.ServicesLocator, "An IFWVisualModelsCollectionViewerControl must have a PART called 'PART_SelectedVisual' (with IFWVisualModelRendererControl type)", IFWLogPriority.High);
            }

            // init the container of the selected visual control
            m_refSelectedItemContainerVM = new IFWDefaultContainerVM()
            {
                ContainerContentRelation = ContainerContentRelations.OnlyFillContent,
            };
            // IsCurrentMediaInteractive may have been set before the template existed, so the new
            // VM takes its current value here.
            UpdateSelectedItemContainerContentRelation();

            // Must follow the part lookup, because it subscribes to the list the fields now refer
            // to.
            BindToParts();

            // Pushes any property values set before the template was applied into the parts.
            UpdateControls();
        }

        /// <summary />
        protected void BindToParts()
        {
            // Without this subscription, user clicks in the list would never change
            // CurrentMediaIndex.
            if (m_refPARTVisualThumbnailsList != null)
            {
                // bind to the selection changed event
                m_refPARTVisualThumbnailsList.SelectionChanged += OnVisualThumbnailsListSelectionChanged;
            }
        }

        /// <summary />
        protected void UnbindFromParts()
        {
            // Runs against the parts from the previous template, or does nothing on the first
            // application.
            if (m_refPARTVisualThumbnailsList != null)
            {
                // clear the listbox from data
                m_refPARTVisualThumbnailsList.ItemsSource = null;

                // unbind events
                m_refPARTVisualThumbnailsList.SelectionChanged -= OnVisualThumbnailsListSelectionChanged;
            }
        }

        /// <summary />
        protected void UpdateSelectedItemContainerContentRelation()
        {
            if (m_refSelectedItemContainerVM != null)
            {
                // Interactive media gets OnlyResizeContent, and all other media gets
                // OnlyFillContent, the value the VM is created with.
                m_refSelectedItemContainerVM.ContainerContentRelation = (IsCurrentMediaInteractive == true) ?
                    ContainerContentRelations.OnlyResizeContent :
                    ContainerContentRelations.OnlyFillContent;
            }
        }

        /// <summary />
        protected void UpdateControls()
        {
            // update the visual thumbnails list
            if (m_refPARTVisualThumbnailsList != null)
            {
                // Setting ItemsSource and SelectedIndex can raise SelectionChanged, which this
                // flag tells the handler to ignore.
                m_bIgnoreListboxSelectionChanges = true;
                m_refPARTVisualThumbnailsList.ServicesLocator = this.ServicesLocator;
                m_refPARTVisualThumbnailsList.ItemsSource = this.Visuals;
                // Assigned after ItemsSource so the index refers to the new items.
                m_refPARTVisualThumbnailsList.SelectedIndex = this.CurrentMediaIndex;
                m_refPARTVisualThumbnailsList.ShowIcons = this.ShowIcons;
                // Cleared again only on normal completion; an exception in the setters above would
                // leave it set.
                m_bIgnoreListboxSelectionChanges = false;
            }

            // update the selected visual control
            if (m_refPARTSelectedVisualControl != null)
            {
                // With three visuals, indexes 0 to 2 show a visual, while index 3 takes the else
                // branch and clears the renderer.
                if (this.Visuals != null && this.CurrentMediaIndex >= 0 && this.CurrentMediaIndex < this.Visuals.Count)
                {
                    m_refPARTSelectedVisualControl.ServicesLocator = this.ServicesLocator;
                    m_refPARTSelectedVisualControl.Visual = this.Visuals[this.CurrentMediaIndex];
                    m_refPARTSelectedVisualControl.ContainerInterface = m_refSelectedItemContainerVM;
                }
                else
                {
                    // All three are cleared together, so the renderer never holds a container or
                    // locator without a visual.
                    m_refPARTSelectedVisualControl.ServicesLocator = null;
                    m_refPARTSelectedVisualControl.Visual = null;
                    m_refPARTSelectedVisualControl.ContainerInterface = null;
                }
            }
        }

        #endregion

        #region Event handlers

        /// <summary />
        protected virtual void OnVisualCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Any add, remove or replace re-runs the full update, so removing the last item while
            // it is selected clears the renderer.
            UpdateControls();
        }

        /// <summary />
        protected void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Only a null Visual triggers an update on becoming visible, which restores what was
            // cleared when the control was hidden without resetting a visual already shown.
            if (this.IsVisible == true)
            {
                // Visible => update the rendering control
                if (m_refPARTSelectedVisualControl != null && m_refPARTSelectedVisualControl.Visual == null)
                {
                    UpdateControls();
                }
            }
            else
            {
                // NotVisible => stop the rendering
                if (m_refPARTSelectedVisualControl != null)
                {
                    // Only Visual is cleared; ServicesLocator and ContainerInterface stay set, and
                    // the visual is restored on the next visible change or update.
                    m_refPARTSelectedVisualControl.Visual = null;
                }
            }
        }

        /// <summary />
        protected void OnVisualThumbnailsListSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Skips events raised by UpdateControls, so only selections made in the list reach
            // CurrentMediaIndex.
            if (m_bIgnoreListboxSelectionChanges == false)
            {
                // This goes through coercion and OnCurrentMediaIndexChanged, which calls
                // UpdateControls and writes the coerced index back to the list under the guard
                // flag.
                this.CurrentMediaIndex = m_refPARTVisualThumbnailsList.SelectedIndex;
            }
        }

        #endregion
    }
}
