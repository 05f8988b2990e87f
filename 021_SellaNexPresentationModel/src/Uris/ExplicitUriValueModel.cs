/*
 * Holds a URI assigned directly and returns it as Data, with no dependence on runtime services.
 * Setting ExplicitUri raises ExplicitUriChanged and then DataChanged. Copying from another
 * instance builds a fresh Uri from the source's original text.
 */
using System;
using System.Collections.Generic;
using SellaNex.MVVM.ViewModel;
using SellaNex.Presentation.Model.Properties;
using SellaNex.ServicesLocator.Interfaces;
using System.Windows.Markup;
using SellaNex.MVVM.ViewModel.TreeViewModel.Attributes;

namespace SellaNex.Presentation.Model.Uris
{
    public class ExplicitUriValueModel : UriValueModel
    {
        #region Data property

        /// <summary>
        /// Backing store for ExplicitUri. It is null until a URI is assigned.
        /// </summary>
        protected Uri m_refExplicitUri = null;
       
        /// <summary>
        /// Returns the stored URI itself, so Data and ExplicitUri always agree.
        /// </summary>
        public override object Data
        {
            get { return ExplicitUri; }
        }

        #endregion

        #region ExplicitUri property

        public Uri ExplicitUri
        {
            get { return m_refExplicitUri; }
            set
            {
                Uri refOldValue = m_refExplicitUri;

                // The setter changes nothing unless validation accepts the value. The Handle hook
                // then runs before property notification and both events.
                if (ValidateExplicitUriChange(refOldValue, value))
                {
                    m_refExplicitUri = value;

                    HandleExplicitUriChanged(refOldValue, m_refExplicitUri);
                    NotifyPropertyChanged("ExplicitUri", refOldValue, value);

                    RaiseExplicitUriChanged(refOldValue, m_refExplicitUri);
                    // Data is ExplicitUri, so every accepted change also signals a data change.
                    RaiseDataChanged();
                }
            }
        }

        #endregion

        #region ExplicitUriChanged event

        /// <summary>
        /// Combined ExplicitUriChanged subscribers. It is null when there are none.
        /// </summary>
        private IFWPropertyChangedEventHandler<Uri> m_dExplicitUriChangedHandler = null;

        public event IFWPropertyChangedEventHandler<Uri> ExplicitUriChanged
        {
            // The loop retries until the combined delegate replaces the exact snapshot it was
            // built from. A concurrent subscriber is therefore not lost.
            add
            {
                IFWPropertyChangedEventHandler<Uri> dPreviousHandler;
                IFWPropertyChangedEventHandler<Uri> dCurrentHandler = m_dExplicitUriChangedHandler;
                do
                {
                    dPreviousHandler = dCurrentHandler;
                    IFWPropertyChangedEventHandler<Uri> dNewHandler =
                        (IFWPropertyChangedEventHandler<Uri>)
                        Delegate.Combine(dPreviousHandler, value);
                    dCurrentHandler = System.Threading.Interlocked.CompareExchange(ref m_dExplicitUriChangedHandler, dNewHandler, dPreviousHandler);
                }
                while (dCurrentHandler != dPreviousHandler);
            }

            // Removes the handler with the same retry loop. An unknown handler leaves the list
            // unchanged.
            remove
            {
                IFWPropertyChangedEventHandler<Uri> dPreviousHandler;
                IFWPropertyChangedEventHandler<Uri> dCurrentHandler = m_dExplicitUriChangedHandler;
                do
                {
                    dPreviousHandler = dCurrentHandler;
                    IFWPropertyChangedEventHandler<Uri> dNewHandler =
                        (IFWPropertyChangedEventHandler<Uri>)
                        Delegate.Remove(dPreviousHandler, value);
                    dCurrentHandler = System.Threading.Interlocked.CompareExchange(ref m_dExplicitUriChangedHandler, dNewHandler, dPreviousHandler);
                }
                while (dCurrentHandler != dPreviousHandler);
            }
        }

        /// <summary>
        /// No-op without subscribers. Handlers receive the old and new URIs.
        /// </summary>
        protected void RaiseExplicitUriChanged(Uri refOldValue, Uri refNewValue)
        {
            if (m_dExplicitUriChangedHandler != null)
            {
                m_dExplicitUriChangedHandler(this, new IFWPropertyChangedEventArgs<Uri>(refOldValue, refNewValue));
            }
        }

        #endregion

        #region Handles property change

        /// <summary>
        /// System.Uri overloads != to compare by value. A different instance with an equal URI is
        /// therefore not a change, and null over null is ignored.
        /// </summary>
        protected virtual bool ValidateExplicitUriChange(Uri refOldValue, Uri refRequestedValue)
        {
            return (refOldValue != refRequestedValue);
        }

        /// <summary>
        /// Empty hook for subclasses. It runs after the field is stored and before notification.
        /// </summary>
        protected virtual void HandleExplicitUriChanged(Uri refOldValue, Uri refNewValue)
        {
        }

        #endregion

        public ExplicitUriValueModel()
        {
            //
            // Constructor initialization
            //
        }

        /// <summary>
        /// Copies the URI only when the source is also an ExplicitUriValueModel.
        /// </summary>
        protected override void FillPropertiesFrom(object refObj, IIFWServicesLocator refServicesLocator)
        {
            base.FillPropertiesFrom(refObj, refServicesLocator);

            if (refObj is ExplicitUriValueModel)
            {
                var refExplicitUriValueModel = refObj as ExplicitUriValueModel;

                // Clearing first makes a null source URI produce null. When both the old and new
                // values are non-null, listeners see two changes: one to null, then one to the
                // copy.
                ExplicitUri = null;

                if (refExplicitUriValueModel.ExplicitUri != null)
                {
                    // Builds a new Uri from the source's original text so the copy owns its
                    // instance. RelativeOrAbsolute keeps relative URIs accepted.
                    ExplicitUri = new Uri(refExplicitUriValueModel.ExplicitUri.OriginalString, UriKind.RelativeOrAbsolute);
                }
            }
        }
    }
}
