using SellaNex.Composer.Common;
using SellaNex.MVVM.ViewModel;

namespace SellaNex.Composer.Extension.DotNet.Sections {
    /// <summary>
    /// Carousel edition model with full properties view support
    /// </summary>
    public class CarouselCollectionSectionEditorVM : CollectionWithItemSizeSectionEditorVM {

        #region Protected Fields

        /// <summary>
        /// Backing store for the Angle PropertyEditor VM
        /// </summary>
        protected PropertyEditor m_refAngleEditor;

        /// <summary>
        /// Event that is raised when the Angle PropertyEditor VM is changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<PropertyEditor> AngleEditorChanged;

        /// <summary>
        /// Diameter Editor Property Editor VM
        /// </summary>
        protected PropertyEditor m_refDiameterEditor;

        /// <summary>
        /// Event that is raised when the Diameter Editor Property Editor VM is changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<PropertyEditor> DiameterEditorChanged;

        /// <summary>
        /// Orientation Editor Property Editor VM
        /// </summary>
        protected PropertyEditor m_refOrientationEditor;

        /// <summary>
        /// Event that is raised when the Orientation Editor Property Editor VM is changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<PropertyEditor> OrientationEditorChanged;
        #endregion

        #region Public Properties

        /// <summary>
        /// Gets or sets the Angle PropertyEditor VM
        /// </summary>
        public PropertyEditor AngleEditor {
            get { return m_refAngleEditor; }

            set {
                PropertyEditor refOldValue = m_refAngleEditor;
                // A change is applied only when the validator accepts it. By default this means a
                // different instance. Assigning the same instance again is a no-op with no
                // notifications.
                if (ValidateAngleEditorChange(refOldValue, value)) {
                    // The field is stored before the hook and the notifications, so anything they
                    // call sees the new editor through the getter.
                    m_refAngleEditor = value;
                    HandleAngleEditorChanged(refOldValue, m_refAngleEditor);
                    // The generic property notification for bindings goes out before the typed
                    // event.
                    NotifyPropertyChanged("AngleEditor");
                    RaiseAngleEditorChanged(refOldValue, m_refAngleEditor);
                }
            }
        }

        /// <summary>
        /// Validates changes applied to the Angle PropertyEditor Editor.
        /// </summary>
        /// <param name="refOldValue">The old value.</param>
        /// <param name="refRequestedValue">The new value.</param>
        /// <returns></returns>
        protected virtual bool ValidateAngleEditorChange(
                                                PropertyEditor refOldValue,
                                                PropertyEditor refRequestedValue) {
            // Reference equality is used, so two distinct but equal editors still count as a
            // change. Overrides may return false to veto an assignment.
            return !ReferenceEquals(refOldValue, refRequestedValue);
        }

        /// <summary>
        /// Handles changes applied to the Angle PropertyEditor Editor.
        /// </summary>
        /// <param name="refOldValue">The old value.</param>
        /// <param name="refNewValue">The new value.</param>
        protected virtual void HandleAngleEditorChanged(
                                                PropertyEditor refOldValue,
                                                PropertyEditor refNewValue) {
        }

        /// <summary>
        /// Raises the <see cref="E:AngleEditorChanged"/> evnt.
        /// </summary>
        /// <param name="refOldValue">The old value.</param>
        /// <param name="refNewValue">The new value.</param>
        protected void RaiseAngleEditorChanged(
                                                PropertyEditor refOldValue,
                                                PropertyEditor refNewValue) {
            // The delegate is copied to a local first, so a handler removed between the null check
            // and the call cannot leave it null.
            IFWPropertyChangedEventHandler<PropertyEditor> pEvent = AngleEditorChanged;
            if (pEvent != null) {
                pEvent(this, new IFWPropertyChangedEventArgs<PropertyEditor>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Gets or sets the Diameter Editor Property Editor VM
        /// </summary>
        public PropertyEditor DiameterEditor {
            get { return m_refDiameterEditor; }

            set {
                PropertyEditor refOldValue = m_refDiameterEditor;
                // Same order as AngleEditor: validate, store, hook, then bindings notification and
                // typed event.
                if (ValidateDiameterEditorChange(refOldValue, value)) {
                    m_refDiameterEditor = value;
                    HandleDiameterEditorChanged(refOldValue, m_refDiameterEditor);
                    NotifyPropertyChanged("DiameterEditor");
                    RaiseDiameterEditorChanged(refOldValue, m_refDiameterEditor);
                }
            }
        }

        /// <summary>
        /// Validates changes applied to the Diameter Editor Property Editor Editor.
        /// </summary>
        /// <param name="refOldValue">The old value.</param>
        /// <param name="refRequestedValue">The new value.</param>
        /// <returns></returns>
        protected virtual bool ValidateDiameterEditorChange(
                                                PropertyEditor refOldValue,
                                                PropertyEditor refRequestedValue) {
            // Reference equality, as for the angle editor. Returning false keeps the current
            // editor.
            return !ReferenceEquals(refOldValue, refRequestedValue);
        }

        /// <summary>
        /// Handles changes applied to the Diameter Editor Property Editor Editor.
        /// </summary>
        /// <param name="refOldValue">The old value.</param>
        /// <param name="refNewValue">The new value.</param>
        protected virtual void HandleDiameterEditorChanged(
                                                PropertyEditor refOldValue,
                                                PropertyEditor refNewValue) {
        }

        /// <summary>
        /// Raises the <see cref="E:DiameterEditorChanged"/> evnt.
        /// </summary>
        /// <param name="refOldValue">The old value.</param>
        /// <param name="refNewValue">The new value.</param>
        protected void RaiseDiameterEditorChanged(
                                                PropertyEditor refOldValue,
                                                PropertyEditor refNewValue) {
            // The local copy guards the null check against a concurrent unsubscribe.
            IFWPropertyChangedEventHandler<PropertyEditor> pEvent = DiameterEditorChanged;
            if (pEvent != null) {
                pEvent(this, new IFWPropertyChangedEventArgs<PropertyEditor>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Gets or sets the Orientation Editor Property Editor VM
        /// </summary>
        public PropertyEditor OrientationEditor {
            get { return m_refOrientationEditor; }

            set {
                PropertyEditor refOldValue = m_refOrientationEditor;
                // Same order as AngleEditor: validate, store, hook, then bindings notification and
                // typed event.
                if (ValidateOrientationEditorChange(refOldValue, value)) {
                    m_refOrientationEditor = value;
                    HandleOrientationEditorChanged(refOldValue, m_refOrientationEditor);
                    NotifyPropertyChanged("OrientationEditor");
                    RaiseOrientationEditorChanged(refOldValue, m_refOrientationEditor);
                }
            }
        }

        /// <summary>
        /// Validates changes applied to the Orientation Editor Property Editor Editor.
        /// </summary>
        /// <param name="refOldValue">The old value.</param>
        /// <param name="refRequestedValue">The new value.</param>
        /// <returns></returns>
        protected virtual bool ValidateOrientationEditorChange(
                                                PropertyEditor refOldValue,
                                                PropertyEditor refRequestedValue) {
            // Reference equality, as for the angle editor. Returning false keeps the current
            // editor.
            return !ReferenceEquals(refOldValue, refRequestedValue);
        }

        /// <summary>
        /// Handles changes applied to the Orientation Editor Property Editor Editor.
        /// </summary>
        /// <param name="refOldValue">The old value.</param>
        /// <param name="refNewValue">The new value.</param>
        protected virtual void HandleOrientationEditorChanged(
                                                PropertyEditor refOldValue,
                                                PropertyEditor refNewValue) {
        }

        /// <summary>
        /// Raises the <see cref="E:OrientationEditorChanged"/> evnt.
        /// </summary>
        /// <param name="refOldValue">The old value.</param>
        /// <param name="refNewValue">The new value.</param>
        protected void RaiseOrientationEditorChanged(
                                                PropertyEditor refOldValue,
                                                PropertyEditor refNewValue) {
            // The local copy guards the null check against a concurrent unsubscribe.
            IFWPropertyChangedEventHandler<PropertyEditor> pEvent = OrientationEditorChanged;
            if (pEvent != null) {
                pEvent(this, new IFWPropertyChangedEventArgs<PropertyEditor>(refOldValue, refNewValue));
            }
        }
        #endregion

        #region Protected Functions
        /// <summary>
        /// Updates the editors.
        /// </summary>
        protected override void UpdateEditors() {
            // The base editors are refreshed first, so PropertiesView and the inherited editors
            // are current before the carousel settings are looked up.
            base.UpdateEditors();
            // With no properties view, all three editors keep their earlier values.
            if (PropertiesView != null) {
                // The panel's property names differ from this model's: "ViewAngle" backs
                // AngleEditor, and "Axis", not "Orientation", backs OrientationEditor.
                NamedValueViewVM refAngle = PropertiesView.GetPropertyEditor("ViewAngle", null);
                NamedValueViewVM refDiameter = PropertiesView.GetPropertyEditor("Diameter", null);
                NamedValueViewVM refOrientation = PropertiesView.GetPropertyEditor("Axis", null);
                // When a property is absent from the view, its editor is not cleared. The one
                // assigned by an earlier pass stays in place.
                if (refAngle != null) {
                    // The "as" cast gives null when the view's editor is not a PropertyEditor. The
                    // setter then clears the current editor and reports the change.
                    AngleEditor = refAngle.Editor as PropertyEditor;
                }
                if (refDiameter != null) {
                    DiameterEditor = refDiameter.Editor as PropertyEditor;
                }
                if (refOrientation != null) {
                    OrientationEditor = refOrientation.Editor as PropertyEditor;
                }
            }
        }
        #endregion

        #region Public Functions

        /// <summary>
        /// Releases all resources used by this object.
        /// </summary>
        public override void Dispose() {
            // Going through the setters instead of the fields lets each subscriber see an
            // old-to-null change and detach from the old editor. An editor that is already null
            // raises nothing. This runs before base.Dispose so the base object is still usable
            // while handlers run.
            AngleEditor = null;
            DiameterEditor = null;
            OrientationEditor = null;
            base.Dispose();
        }
        #endregion

    }
}
