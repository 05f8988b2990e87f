/*
 * Gives a map collection section editor three bindable property editors, for latitude, longitude
 * and zoom, on top of the plain properties section editor. UpdateEditors calls the base refresh,
 * then fetches each editor from PropertiesView by its property name and assigns it. Every
 * assignment goes through a setter that may refuse the change, stores the value, calls a hook,
 * notifies bindings and raises a typed event carrying old and new editors. Dispose nulls all three
 * first so subscribers are told before the base class releases its state.
 */
using SellaNex.Composer.Common;
using SellaNex.MVVM.ViewModel;

namespace SellaNex.Composer.Extension.DotNet.Sections
{
    public class MapCollectionSectionEditorVM : PropertiesSectionEditorVM
    {
        #region Properties.

        #region LatitudeEditor.

        /// <summary>
        /// Nothing happens unless ValidateLatitudeEditorChange allows it. After that, the field
        /// update, the hook, the binding notification and the typed event follow in that order, so
        /// anything triggered later sees the new editor.
        /// </summary>
        public PropertyEditor LatitudeEditor
        {
            get
            {
                return this.m_refLatitudeEditor;
            }
            set
            {
                PropertyEditor refOldValue = this.m_refLatitudeEditor;
                if (this.ValidateLatitudeEditorChange(refOldValue, value))
                {
                    this.m_refLatitudeEditor = value;
                    this.HandleLatitudeEditorChanged(refOldValue, this.m_refLatitudeEditor);
                    base.NotifyPropertyChanged("LatitudeEditor");
                    this.RaiseLatitudeEditorChanged(refOldValue, this.m_refLatitudeEditor);
                }
            }
        }

        /// <summary>
        /// Always assign through LatitudeEditor; a direct write here skips the hook and both
        /// notifications.
        /// </summary>
        protected PropertyEditor m_refLatitudeEditor;

        #region Events.

        public event IFWPropertyChangedEventHandler<PropertyEditor> LatitudeEditorChanged;

        protected void RaiseLatitudeEditorChanged(PropertyEditor refOldValue, PropertyEditor refNewValue)
        {
            // The handler list is read once into a local, so it cannot become null between the
            // check and the invocation.
            IFWPropertyChangedEventHandler<PropertyEditor> local0_refDelegate = this.LatitudeEditorChanged;
            if (local0_refDelegate != null)
            {
                local0_refDelegate(this, new IFWPropertyChangedEventArgs<PropertyEditor>(refOldValue, refNewValue));
            }
        }

        #endregion

        #region Callbacks.

        /// <summary>
        /// Refuses only a reassignment of the very same instance (or null to null). Overriding it
        /// is the place to reject unwanted editors.
        /// </summary>
        protected virtual bool ValidateLatitudeEditorChange(PropertyEditor refOldValue, PropertyEditor refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Empty hook called while the new value is already stored but before bindings or event
        /// subscribers hear about it.
        /// </summary>
        protected virtual void HandleLatitudeEditorChanged(PropertyEditor refOldValue, PropertyEditor refNewValue)
        {
        }

        #endregion

        #endregion LatitudeEditor

        #region Longitude.

        /// <summary>
        /// The name given to NotifyPropertyChanged is "LongitudeEditor"; it must stay equal to the
        /// property name for bindings to update.
        /// </summary>
        public PropertyEditor LongitudeEditor
        {
            get
            {
                return this.m_refLongitudeEditor;
            }
            set
            {
                PropertyEditor refOldValue = this.m_refLongitudeEditor;
                if (this.ValidateLongitudeEditorChange(refOldValue, value))
                {
                    this.m_refLongitudeEditor = value;
                    this.HandleLongitudeEditorChanged(refOldValue, this.m_refLongitudeEditor);
                    base.NotifyPropertyChanged("LongitudeEditor");
                    this.RaiseLongitudeEditorChanged(refOldValue, this.m_refLongitudeEditor);
                }
            }
        }

        protected PropertyEditor m_refLongitudeEditor;

        #region Events.

        public event IFWPropertyChangedEventHandler<PropertyEditor> LongitudeEditorChanged;

        protected void RaiseLongitudeEditorChanged(PropertyEditor refOldValue, PropertyEditor refNewValue)
        {
            IFWPropertyChangedEventHandler<PropertyEditor> local0_refDelegate = this.LongitudeEditorChanged;
            if (local0_refDelegate != null)
            {
                local0_refDelegate(this, new IFWPropertyChangedEventArgs<PropertyEditor>(refOldValue, refNewValue));
            }
        }

        #endregion

        #region Callbacks.

        protected virtual bool ValidateLongitudeEditorChange(PropertyEditor refOldValue, PropertyEditor refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        protected virtual void HandleLongitudeEditorChanged(PropertyEditor refOldValue, PropertyEditor refNewValue)
        {
        }

        #endregion
        #endregion Longitude.

        #region ZoomEditor.

        /// <summary>
        /// Uses the same ordering as the latitude and longitude setters, so a subclass hook sees
        /// the zoom editor before any listener does.
        /// </summary>
        public PropertyEditor ZoomEditor
        {
            get
            {
                return this.m_refZoomEditor;
            }
            set
            {
                PropertyEditor refOldValue = this.m_refZoomEditor;
                if (this.ValidateZoomEditorChange(refOldValue, value))
                {
                    this.m_refZoomEditor = value;
                    this.HandleZoomEditorChanged(refOldValue, this.m_refZoomEditor);
                    base.NotifyPropertyChanged("ZoomEditor");
                    this.RaiseZoomEditorChanged(refOldValue, this.m_refZoomEditor);
                }
            }
        }

        protected PropertyEditor m_refZoomEditor;
        
        #region Events.

        public event IFWPropertyChangedEventHandler<PropertyEditor> ZoomEditorChanged;

        protected void RaiseZoomEditorChanged(PropertyEditor refOldValue, PropertyEditor refNewValue)
        {
            IFWPropertyChangedEventHandler<PropertyEditor> local0_refDelegate = this.ZoomEditorChanged;
            if (local0_refDelegate != null)
            {
                local0_refDelegate(this, new IFWPropertyChangedEventArgs<PropertyEditor>(refOldValue, refNewValue));
            }
        }

        #endregion
        
        #region Callbacks.

        protected virtual bool ValidateZoomEditorChange(PropertyEditor refOldValue, PropertyEditor refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        protected virtual void HandleZoomEditorChanged(PropertyEditor refOldValue, PropertyEditor refNewValue)
        {
        }
        
        #endregion
        #endregion ZoomEditor
        #endregion
        #region Methods.

        /// <summary>
        /// Base.UpdateEditors runs first, and only after that is PropertiesView read. Here each
        /// lookup key equals the property name without "Editor". For example, if PropertiesView
        /// holds Latitude and Zoom but no Longitude, LatitudeEditor and ZoomEditor are replaced
        /// while LongitudeEditor keeps its earlier value.
        /// </summary>
        protected override void UpdateEditors()
        {
            base.UpdateEditors();

            if (base.PropertiesView != null)
            {
                NamedValueViewVM latitudeView = base.PropertiesView.GetPropertyEditor("Latitude", null);
                 NamedValueViewVM longitudeView = base.PropertiesView.GetPropertyEditor("Longitude", null);
                 NamedValueViewVM zoomView = base.PropertiesView.GetPropertyEditor("Zoom", null);

                // If the found view's Editor is not a PropertyEditor, "as" produces null and the
                // property is cleared, with events raised. If no view is found, the property is
                // left untouched.
                if (latitudeView != null)
                    LatitudeEditor = latitudeView.Editor as PropertyEditor;

                if (longitudeView != null)
                    LongitudeEditor = longitudeView.Editor as PropertyEditor;

                if (zoomView != null)
                    ZoomEditor = zoomView.Editor as PropertyEditor;
            }
        }
        
        #endregion
        
        #region Constructors.

        public MapCollectionSectionEditorVM()
        {
        }

        #endregion

        /// <summary>
        /// Nulling each editor through its setter gives every subscriber a final change event for
        /// editors that were set. It comes before base.Dispose so handlers still run against a live
        /// base object.
        /// </summary>
        public override void Dispose()
        {
            LatitudeEditor = null;
            LongitudeEditor = null;
            ZoomEditor = null;
            base.Dispose();
        }
    }
}
