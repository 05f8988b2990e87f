/*
 * Keeps a map viewport and a collection of named value editors in two-way sync. The view model
 * owns an IFWMapViewport, created in the constructor, and listens to its latitude, longitude and
 * zoom change events. It also listens to value changes of every editor in the observable
 * collection, following items that are added, removed or given a new editor. Editor edits are
 * copied into the viewport, and viewport changes are written back to the editors named Latitude,
 * Longitude and Zoom. The shared m_bInternalChanges flag stops each copy from setting off the
 * opposite copy while it runs.
 */
namespace SellaNex.Composer.Extension.DotNet.Actions
{
    using SellaNex.Assets.Collections.CollectionViews;
    using SellaNex.Common;
    using SellaNex.Composer.Common;
    using SellaNex.Events;
    using SellaNex.Maths;
    using SellaNex.MVVM.ViewModel;
    using SellaNex.ServicesLocator.Interfaces;
    using SellaNex.SystemCore;
    using System.Globalization;

    public class SetMapViewportActionEditorVM : MethodActionEditorVM
    {
        #region Fields

        /// <summary>
        /// If m_bInternalChanges is set to true, then the internal variables are not updated by binding changes
        /// </summary>
        protected bool m_bInternalChanges = false;

        /// <summary>
        /// Backing field for Viewport. It is assigned only through the property setter, which keeps
        /// the event subscriptions on it consistent. It may hold null.
        /// </summary>
        protected IFWMapViewport m_refViewport;

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the current viewport
        /// </summary>
        /// <value>The current viewport.</value>
        public IFWMapViewport Viewport
        {
            get { return m_refViewport; }
            set
            {
                // The previous viewport is captured before assignment so HandleViewportChanged can
                // detach its handlers and both notifications can report it as the old value.
                IFWMapViewport refOldValue = m_refViewport;

                if (ValidateViewportChange(refOldValue, value))
                {
                    m_refViewport = value;
                    // Handlers are moved to the new viewport before PropertyChanged and
                    // ViewportChanged are raised, so listeners reacting to either see a viewport
                    // that already drives the editors.
                    HandleViewportChanged(refOldValue, m_refViewport);
                    NotifyPropertyChanged("Viewport");
                    RaiseViewportChanged(refOldValue, m_refViewport);
                }
            }
        }

        #endregion

        public event IFWPropertyChangedEventHandler<IFWMapViewport> ViewportChanged;

        protected void RaiseViewportChanged(IFWMapViewport refOldValue, IFWMapViewport refNewValue)
        {
            // With no subscribers the event is null and nothing is raised.
            if (ViewportChanged != null) ViewportChanged(this, new IFWPropertyChangedEventArgs<IFWMapViewport>(refOldValue, refNewValue));
        }
        #region IFWMapViewport handling

        /// <summary>
        /// Derived classes can override this to veto a change; returning false leaves the field,
        /// the subscriptions and both events untouched.
        /// </summary>
        protected virtual bool ValidateViewportChange(IFWMapViewport refOldValue, IFWMapViewport refRequestedValue)
        {
            // Assigning the viewport that is already set is a no-op, which also prevents the same
            // handlers from being attached twice.
            return (refOldValue != refRequestedValue);
        }

        protected virtual void HandleViewportChanged(IFWMapViewport refOldValue, IFWMapViewport refNewValue)
        {
            // Setting Viewport to null only detaches from the old instance, and both sync methods
            // then return early at their null checks.
            if (refOldValue != null)
            {
                refOldValue.LatitudeChanged -= OnViewportChanged;
                refOldValue.LongitudeChanged -= OnViewportChanged;
                refOldValue.ZoomChanged -= OnViewportChanged;
            }
            if (refNewValue != null)
            {
                refNewValue.LatitudeChanged += OnViewportChanged;
                refNewValue.LongitudeChanged += OnViewportChanged;
                refNewValue.ZoomChanged += OnViewportChanged;
            }
        }

        /// <summary>
        /// One handler serves all three viewport events, so a change to any one of them rewrites
        /// the Latitude, Longitude and Zoom editors together.
        /// </summary>
        private void OnViewportChanged(object sender, IFWPropertyChangedEventArgs<double> args)
        {
            UpdateEditorValuesFromViewport();
        }

        #endregion

        #region Constructor

        public SetMapViewportActionEditorVM(IIFWServicesLocator refServicesLocator)
            : base(refServicesLocator)
        {
            // Assigned through the property, not the field, so the setter subscribes to the new
            // viewport's change events.
            this.Viewport = new IFWMapViewport();
        }

        #endregion

        #region NamedValueEditor validation handling (in charge of validation request from the View)

        /// <summary>
        /// Old editors are detached before the base handling runs, and the new ones are attached
        /// after it, so no item stays subscribed to this instance once it leaves the collection.
        /// </summary>
        protected override void HandleEditorsChanged(IFWObservableCollection<NamedValueViewForEditionVM> refOldValue, IFWObservableCollection<NamedValueViewForEditionVM> refNewValue)
        {
            // Unregisters from old editors changed
            if (refOldValue != null)
            {
                refOldValue.ItemAdded -= OnEditorAdded;
                refOldValue.ItemRemoved -= OnEditorRemoved;

                foreach (NamedValueViewForEditionVM refNamedValueViewForEditionVM in refOldValue)
                {
                    // Items without an editor still get EditorChanged hooked, so an editor
                    // assigned later is picked up by OnEditorChanged.
                    if (refNamedValueViewForEditionVM.Editor != null) refNamedValueViewForEditionVM.Editor.EditionValueChanged -= OnEditorEditionValueChanged;
                    refNamedValueViewForEditionVM.EditorChanged -= OnEditorChanged;
                }
            }
            // Handles the editors validation
            base.HandleEditorsChanged(refOldValue, refNewValue);

            // Registers in new editors changed
            if (refNewValue != null)
            {
                foreach (NamedValueViewForEditionVM refNamedValueViewForEditionVM in refNewValue)
                {
                    if (refNamedValueViewForEditionVM.Editor != null) refNamedValueViewForEditionVM.Editor.EditionValueChanged += OnEditorEditionValueChanged;
                    refNamedValueViewForEditionVM.EditorChanged += OnEditorChanged;
                }

                refNewValue.ItemAdded += OnEditorAdded;
                refNewValue.ItemRemoved += OnEditorRemoved;

                // When a new editor collection arrives, the editors' values win: they are pushed
                // into the viewport instead of the reverse.
                UpdateViewportFromEditorValues();
            }
        }

        /// <summary>
        /// Moves the value-change subscription from the replaced editor to its successor, so each
        /// item reports edits from its current editor only.
        /// </summary>
        private void OnEditorChanged(object sender, IFWPropertyChangedEventArgs<NamedValueEditor> args)
        {
            // Register for editor value changes
            if (args.OldValue != null) args.OldValue.EditionValueChanged -= this.OnEditorEditionValueChanged;
            if (args.NewValue != null) args.NewValue.EditionValueChanged += this.OnEditorEditionValueChanged;
        }

        private void OnEditorRemoved(object sender, IFWGenericEventArgs<object> args)
        {
            // Items that are not NamedValueViewForEditionVM are ignored.
            NamedValueViewForEditionVM refNamedValueViewForEditionVM = args.Param as NamedValueViewForEditionVM;
            if (refNamedValueViewForEditionVM == null) return;

            refNamedValueViewForEditionVM.EditorChanged -= OnEditorChanged;
            if (refNamedValueViewForEditionVM.Editor != null) refNamedValueViewForEditionVM.Editor.EditionValueChanged -= OnEditorEditionValueChanged;
        }

        private void OnEditorAdded(object sender, IFWGenericEventArgs<object> args)
        {
            NamedValueViewForEditionVM refNamedValueViewForEditionVM = args.Param as NamedValueViewForEditionVM;
            if (refNamedValueViewForEditionVM == null) return;

            refNamedValueViewForEditionVM.EditorChanged += OnEditorChanged;
            if (refNamedValueViewForEditionVM.Editor != null) refNamedValueViewForEditionVM.Editor.EditionValueChanged += OnEditorEditionValueChanged;
        }

        /// <summary>
        /// Any single edit triggers a full pass over all editors, not just the one that changed.
        /// </summary>
        private void OnEditorEditionValueChanged(object sender, IFWPropertyChangedEventArgs<object> args)
        {
            UpdateViewportFromEditorValues();
        }

        #endregion

        #region Remapping

        private void UpdateViewportFromEditorValues()
        {
            // Re-entrancy guard: setting Viewport.Latitude below raises LatitudeChanged, which
            // calls UpdateEditorValuesFromViewport; that call returns at its own check of this
            // flag.
            if (m_bInternalChanges) return;
            if (this.Viewport == null) return;
            if (this.Editors == null) return;

            m_bInternalChanges = true;

            double dblConvertedValue;

            foreach (NamedValueViewForEditionVM refEditor in this.Editors)
            {
                if (refEditor.Editor != null && refEditor.Editor.EditionValue != null)
                {
                    switch (refEditor.Editor.Definition.Name)
                    {
                        case "Latitude":
                            // Inside the switch, continue moves on to the next editor. A Latitude
                            // editor holding anything other than an IFWLatitude is skipped, and
                            // the viewport keeps its latitude.
                            if (!(refEditor.Editor.EditionValue is IFWLatitude)) continue;
                            this.Viewport.Latitude = (refEditor.Editor.EditionValue as IFWLatitude).Value;
                            break;
                        case "Longitude":
                            if (!(refEditor.Editor.EditionValue is IFWLongitude)) continue;
                            this.Viewport.Longitude = (refEditor.Editor.EditionValue as IFWLongitude).Value;
                            break;
                        case "Zoom":
                            // Zoom accepts any value that TryConvertToDouble can turn into a
                            // double under NumberStyles.Any. If conversion fails, the viewport's
                            // zoom is left unchanged.
                            if (IFWMathHelper.TryConvertToDouble(refEditor.Editor.EditionValue, out dblConvertedValue, null, NumberStyles.Any))
                            {
                                this.Viewport.Zoom = dblConvertedValue;
                            }
                            break;
                    }
                }
            }

            m_bInternalChanges = false;
        }

        private void UpdateEditorValuesFromViewport()
        {
            // Same guard as in the other direction: setting EditionValue below raises
            // EditionValueChanged, and UpdateViewportFromEditorValues then returns without writing
            // back.
            if (m_bInternalChanges) return;
            if (this.Viewport == null) return;
            if (this.Editors == null) return;

            m_bInternalChanges = true;

            foreach (NamedValueViewForEditionVM refEditor in this.Editors)
            {
                // Editors whose definition name is not Latitude, Longitude or Zoom are left
                // untouched; the names must match exactly, including case. An item without an
                // editor is skipped.
                if (refEditor.Editor == null) continue;
                switch (refEditor.Editor.Definition.Name)
                {
                    case "Latitude":
                        // Latitude and longitude are wrapped in new IFWLatitude and IFWLongitude
                        // objects, matching the type checks applied when reading them back.
                        refEditor.Editor.EditionValue = new IFWLatitude(this.Viewport.Latitude);
                        break;
                    case "Longitude":
                        refEditor.Editor.EditionValue = new IFWLongitude(this.Viewport.Longitude);
                        break;
                    case "Zoom":
                        // Zoom is stored as a plain double, so a viewport zoom of 12.5 gives an
                        // EditionValue of 12.5 that TryConvertToDouble reads back as 12.5.
                        refEditor.Editor.EditionValue = this.Viewport.Zoom;
                        break;
                }
            }

            // Clearing the flag re-enables both sync directions for later events.
            m_bInternalChanges = false;
        }

        #endregion
    }
}
