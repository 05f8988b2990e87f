/*
 * Describes a resource that a model depends on: a URI given as a property value, plus its length,
 * last modification date, an info dictionary and an archive name. URI, Length,
 * LastModificationDate and Archive change only when the new value differs; Infos is reassigned
 * every time. Only URI adds validate and handle hooks and a typed event. Cloning copies these
 * values from another instance, and the mashup build and injection steps rewrite the URI through
 * their processing context.
 */
using System;
using System.Collections.Generic;

using SellaNex.ServicesLocator.Interfaces;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel.Attributes;


using System.Windows;

using SellaNex.Presentation.Model.Contracts;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.MashUp;
using SellaNex.Presentation.Model.Properties;


namespace SellaNex.Presentation.Model.Resources
{
	public class ResourceDependencyModel : AbstractModel
	{
		#region Variables Members

		protected PropertyValueModel m_refURI = null;

		/// <summary>
		/// Starts at -1 rather than 0; a copied instance takes the source's value through
		/// FillPropertiesFrom.
		/// </summary>
		protected long m_refLength = -1;

		protected DateTime? m_refLastModificationDate = null;

		protected Dictionary<string, string> m_refInfos;

        protected string m_refArchive = string.Empty;

		#endregion	// Variables Members

		#region Interface INotifyPropertyChanged

		[IFWRegisterChild]
		public PropertyValueModel URI
		{
			get { return m_refURI; }
			set
			{
				PropertyValueModel refOldValue = this.m_refURI;

				// By default only a different reference passes; the handle hook, the notification
				// and the typed event then run in that order.
				if (this.ValidateURIChange(refOldValue, value))
				{
					this.m_refURI = value;

					this.HandleURIChanged(refOldValue, this.m_refURI);

					this.NotifyPropertyChanged("URI", refOldValue, this.m_refURI);

					this.RaiseURIChanged(refOldValue, this.m_refURI);
				}
			}
		}

		public event IFWPropertyChangedEventHandler<PropertyValueModel> URIChanged;
		protected void RaiseURIChanged(PropertyValueModel refOldValue, PropertyValueModel refNewValue)
		{
			IFWPropertyChangedEventHandler<PropertyValueModel> refLocalHandler = URIChanged;
			if (refLocalHandler != null)
				refLocalHandler(this, new IFWPropertyChangedEventArgs<PropertyValueModel>(refOldValue, refNewValue));
		}

		public long Length
		{
			get { return m_refLength; }
			set
			{
				long refOldValue = this.m_refLength;

				// Length has no validation hook or typed event; the value comparison alone decides
				// whether to notify.
				if (this.m_refLength != value)
				{
					this.m_refLength = value;

					this.NotifyPropertyChanged("Length", refOldValue, value);
				}
			}
		}

		public DateTime? LastModificationDate
		{
			get { return m_refLastModificationDate; }
			set
			{
				DateTime? refOldValue = this.m_refLastModificationDate;

				// Nullable comparison: null to null is no change, while null to a date is a
				// change.
				if (this.m_refLastModificationDate != value)
				{
					this.m_refLastModificationDate = value;

					this.NotifyPropertyChanged("LastModificationDate", refOldValue, value);
				}
			}
		}

		public Dictionary<string, string> Infos
		{
			get { return this.m_refInfos; }
			set
			{
				// No equality check: assigning the same dictionary still fires the notification,
				// and that notification carries no old or new value.
				this.m_refInfos = value;
				this.NotifyPropertyChanged("Infos");
			}
		}

        public string Archive
        {
            get { return this.m_refArchive; }
            set
            {
                string refOldValue = this.m_refArchive;

                if (this.m_refArchive != value)
                {
                    this.m_refArchive = value;

                    this.NotifyPropertyChanged("Archive", refOldValue, value);
                }
            }
        }

		#endregion	// Interface INotifyPropertyChanged

		#region Methods

		protected virtual bool ValidateURIChange(PropertyValueModel refOldValue, PropertyValueModel refRequestedValue)
		{
			return refOldValue != refRequestedValue;
		}
		protected virtual void HandleURIChanged(PropertyValueModel refOldValue, PropertyValueModel refNewValue)
		{
		}
		#endregion

		#region Override methods - Utilisés pour faire le clone

		/// <summary>
		/// Copies state from another ResourceDependencyModel after the base copy; a source of any
		/// other type leaves these properties untouched.
		/// </summary>
		protected override void FillPropertiesFrom(object refObj, IIFWServicesLocator refServicesLocator)
		{
			base.FillPropertiesFrom(refObj, refServicesLocator);

			if (refObj is ResourceDependencyModel)
			{
				ResourceDependencyModel refResourceDependencyObj = refObj as ResourceDependencyModel;

				// A null source URI leaves this URI as it was instead of clearing it. The URI is
				// cloned with the services locator, while Infos is assigned by reference, so both
				// instances share one dictionary.
				if (refResourceDependencyObj.URI != null)
					this.URI = refResourceDependencyObj.URI.Clone(refServicesLocator) as PropertyValueModel;

				this.Length = refResourceDependencyObj.Length;
				this.LastModificationDate = refResourceDependencyObj.LastModificationDate;
				this.Infos = refResourceDependencyObj.Infos;
				this.Archive = refResourceDependencyObj.Archive;
			}
		}

		internal override void FinalizeMashupBuilderProcessing(MashupBuilderProcessingContext refContext)
		{
			base.FinalizeMashupBuilderProcessing(refContext);

			// The processed value is assigned back through the setter, so listeners are notified
			// only if the context returns a different object.
			URI = refContext.ProcessPropertyValue(URI);
		}

		internal override void FinalizeMashupInjectorProcessing(MashupInjectorProcessingContext refContext)
		{
			base.FinalizeMashupInjectorProcessing(refContext);

			// Same URI rewrite as the builder step, using the injector context instead.
			URI = refContext.ProcessPropertyValue(URI);
		}

		#endregion
	}
}
