using System;

using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Contracts;
using SellaNex.Presentation.Model.Properties;

namespace SellaNex.Presentation.Model.Model.ReferenceContext
{
	#region ConverterReferenceContext
    /// <summary>
	/// Représente un objet vu comme un contexte pour des références inter-objet, spécifiquement à un "ConvertedProperty".
	/// </summary>
    public class ConverterReferenceContext : ReferenceContext
    {
		#region ConvertedProperty

		#region Accesseurs
        /// <summary>
        /// Accède ou définit la valeur de la propriété à convertir.
        /// </summary>
		public ConvertedPropertyValueModel ConvertedProperty
        {
			get
			{
				return m_refConvertedProperty;
			}
			set
			{
				ConvertedPropertyValueModel refOldValue = m_refConvertedProperty;

				// Reference comparison: assigning the same instance is a no-op, so no
				// unsubscribe/resubscribe and no events fire.
				if (refOldValue != value)
				{
					// The field is stored before the handler runs, so UpdateConverterInfos inside
					// the handler reads the new ConvertedProperty.
					m_refConvertedProperty = value;
					// Handler runs before NotifyPropertyChanged and the typed event, so Converter
					// and ConverterName are already refreshed when subscribers see
					// ConvertedProperty change.
					this.HandleConvertedPropertyChanged(refOldValue, m_refConvertedProperty);
					NotifyPropertyChanged("ConvertedProperty");

					RaiseConvertedPropertyChanged(refOldValue, m_refConvertedProperty);
				}
			}
        }
        /// <summary>
        /// Notifié lorsque la valeur de la propriété <see cref="ConvertedProperty"/> a été modifiée.
        /// </summary>
		public event IFWPropertyChangedEventHandler<ConvertedPropertyValueModel> ConvertedPropertyChanged;
        /// <summary>
        /// Déclenche l'évènement <see cref="ConvertedPropertyChanged"/>.
        /// </summary>
        /// <param name="refOldValue">La valeur précédente.</param>
        /// <param name="refNewValue">La valeur nouvelle.</param>
		protected void RaiseConvertedPropertyChanged(ConvertedPropertyValueModel refOldValue, ConvertedPropertyValueModel refNewValue)
		{
			if (this.ConvertedPropertyChanged != null)
			{
				this.ConvertedPropertyChanged(this, new IFWPropertyChangedEventArgs<ConvertedPropertyValueModel>(refOldValue, refNewValue));
			}
		}

		#endregion
		#endregion

		#region Converter

		#region Accesseurs
        /// <summary>
        /// Accède ou définit la valeur de la propriété "Converter".
        /// </summary>
		public ExternalConvertersModel Converter
        {
			get
			{
				return m_refConverter;
			}
			set
			{
				ExternalConvertersModel refOldValue = m_refConverter;
				
				// Reference comparison on the model; the handler runs before notification,
				// matching the order used by every setter in this class.
				if(refOldValue != value)
				{
					m_refConverter = value;
					this.HandleConverterChanged(refOldValue, m_refConverter);
					NotifyPropertyChanged("Converter");
				
					RaiseConverterChanged(refOldValue, m_refConverter);
				}
			}
        }
        /// <summary>
        /// Notifié lorsque la valeur de la propriété "Converter" a été modifiée.
        /// </summary>
		public event IFWPropertyChangedEventHandler<ExternalConvertersModel> ConverterChanged;
        /// <summary>
        /// Déclenche l'évènement <see cref="ConverterChanged"/>.
        /// </summary>
        /// <param name="refOldValue">La valeur précédente.</param>
        /// <param name="refNewValue">La valeur nouvelle.</param>
		protected void RaiseConverterChanged(ExternalConvertersModel refOldValue, ExternalConvertersModel refNewValue)
		{
			if (this.ConverterChanged != null)
			{
				this.ConverterChanged(this, new IFWPropertyChangedEventArgs<ExternalConvertersModel>(refOldValue, refNewValue));
			}
		}

		#endregion
		#endregion

		#region ConverterName

		#region Accesseurs
        /// <summary>
        /// Accède ou définit la valeur de la propriété "ConverterName".
        /// </summary>
		public string ConverterName
        {
			get
			{
				return m_refConverterName;
			}
			set
			{
				string refOldValue = m_refConverterName;
				
				// String comparison is by value, so assigning an equal string raises no events.
				if(refOldValue != value)
				{
					m_refConverterName = value;
					this.HandleConverterNameChanged(refOldValue, m_refConverterName);
					NotifyPropertyChanged("ConverterName");
				
					RaiseConverterNameChanged(refOldValue, m_refConverterName);
				}
			}
        }
        /// <summary>
        /// Notifié lorsque la valeur de la propriété "ConverterName" a été modifiée.
        /// </summary>
		public event IFWPropertyChangedEventHandler<string> ConverterNameChanged;
        /// <summary>
        /// Déclenche l'évènement <see cref="ConverterNameChanged"/>.
        /// </summary>
        /// <param name="refOldValue">La valeur précédente.</param>
        /// <param name="refNewValue">La valeur nouvelle.</param>
		protected void RaiseConverterNameChanged(string refOldValue, string refNewValue)
		{
			if (this.ConverterNameChanged != null)
			{
				this.ConverterNameChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
			}
		}

		#endregion
		#endregion

		#region Parameter

		#region Accesseurs
        /// <summary>
        /// Accède ou définit la valeur de la propriété "Parameter".
        /// </summary>
		public string Parameter
        {
			get
			{
				return m_refParameter;
			}
			set
			{
				string refOldValue = m_refParameter;
				
				if(refOldValue != value)
				{
					m_refParameter = value;
					this.HandleParameterChanged(refOldValue, m_refParameter);
					NotifyPropertyChanged("Parameter");
				
					RaiseParameterChanged(refOldValue, m_refParameter);
				}
			}
        }
        /// <summary>
        /// Notifié lorsque la valeur de la propriété "Parameter" a été modifiée.
        /// </summary>
		public event IFWPropertyChangedEventHandler<string> ParameterChanged;
        /// <summary>
        /// Déclenche l'évènement <see cref="ParameterChanged"/>.
        /// </summary>
        /// <param name="refOldValue">La valeur précédente.</param>
        /// <param name="refNewValue">La valeur nouvelle.</param>
		protected void RaiseParameterChanged(string refOldValue, string refNewValue)
		{
			if (this.ParameterChanged != null)
			{
				this.ParameterChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
			}
		}

		#endregion
		#endregion

        #region ConverterReferenceContext
        /// <summary>
        /// Constructeur avec paramètre d'initialisation.
        /// </summary>
        /// <param name="refProperty">La valeur à convertir.</param>
        /// <param name="strParameter">Le paramètre transmis au convertisseur.</param>
        public ConverterReferenceContext(ConvertedPropertyValueModel refProperty, string strParameter)
        {
            // Initialisation
			this.ConvertedProperty = refProperty;
            // The Parameter setter skips when the value equals the field's default null, so a null
            // parameter raises no ParameterChanged.
            this.Parameter = strParameter;
        }
        #endregion

        #region HandleConvertedProperty
        /// <summary>
        /// Met à jour les informations du convertisseur lorsque la propriété convertie est modifiée.
        /// </summary>
        /// <param name="refSource">La source de la modification.</param>
        /// <param name="refArgs">Les arguments de la modification.</param>
        protected void OnConvertedPropertyModelPropertyModified(IFWTreeViewModel refSource, ModelPropertyModifiedEventArgs refArgs)
        {
            // Any modification of the converted property re-derives both values; the setters then
            // only raise events when the result actually differs.
            this.UpdateConverterInfos();
        }
        /// <summary>
        /// Appelé lorsque la propriété <see cref="ConvertedProperty"/> change.
        /// </summary>
		/// <param name="refOldValue">La valeur précédente.</param>
		/// <param name="refNewValue">La valeur nouvelle.</param>
		protected virtual void HandleConvertedPropertyChanged(ConvertedPropertyValueModel refOldValue, ConvertedPropertyValueModel refNewValue)
        {
			if(refOldValue != null)
			{
				// Unsubscribe from the old value first; otherwise a replaced property would keep
				// calling UpdateConverterInfos on this context and keep it reachable.
				refOldValue.ModelPropertyModified -= OnConvertedPropertyModelPropertyModified;
			}

			if(refNewValue != null)
			{
				// Subscribe so later edits inside the converted property recompute Converter and
				// ConverterName, not only a swap of the whole object.
				refNewValue.ModelPropertyModified += OnConvertedPropertyModelPropertyModified;
			}

			// Always recompute, including when the new value is null, which resets Converter and
			// ConverterName to null.
			UpdateConverterInfos();
        }
        /// <summary>
        /// Appelé lorsque la propriété <see cref="Converter"/> change.
        /// </summary>
        /// <param name="refOldValue">La valeur précédente.</param>
        /// <param name="refNewValue">La valeur nouvelle.</param>
		protected virtual void HandleConverterChanged(ExternalConvertersModel refOldValue, ExternalConvertersModel refNewValue)
        {
        }
        /// <summary>
        /// Appelé lorsque la propriété <see cref="ConverterName"/> change.
        /// </summary>
        /// <param name="refOldValue">La valeur précédente.</param>
        /// <param name="refNewValue">La valeur nouvelle.</param>
		protected virtual void HandleConverterNameChanged(string refOldValue, string refNewValue)
        {
        }
        /// <summary>
        /// Appelé lorsque la propriété <see cref="Parameter"/> change.
        /// </summary>
        /// <param name="refOldValue">La valeur précédente.</param>
        /// <param name="refNewValue">La valeur nouvelle.</param>
		protected virtual void HandleParameterChanged(string refOldValue, string refNewValue)
        {
        }
        /// <summary>
        /// Met à jour le convertisseur et son nom à partir de la propriété convertie.
        /// </summary>
        protected void UpdateConverterInfos()
		{
			// Converter is derived state: any missing link, or a ConverterInstance that is not an
			// ExternalConvertersPropertyValueModel, yields null rather than keeping a stale value.
			if (ConvertedProperty != null && ConvertedProperty.ConverterInstance != null)
			{
				if (ConvertedProperty.ConverterInstance is ExternalConvertersPropertyValueModel)
				{
					// If the Composite is not an ExternalConvertersModel, the 'as' cast also gives
					// null.
					this.Converter = (ConvertedProperty.ConverterInstance as ExternalConvertersPropertyValueModel).Composite as ExternalConvertersModel;
				}
				else
				{
					this.Converter = null;
				}
			}
			else
			{
				this.Converter = null;
			}

			// ConverterName is taken only from an explicit value; any other kind of ConverterName
			// model yields null.
			if (ConvertedProperty != null && ConvertedProperty.ConverterName != null)
			{
				if (ConvertedProperty.ConverterName is ValuePropertyValueModel)
				{
					this.ConverterName = (ConvertedProperty.ConverterName as ValuePropertyValueModel).ExplicitValue;
				}
				else
				{
					this.ConverterName = null;
				}
			}
			else
			{
				this.ConverterName = null;
			}
		}
        #endregion

		#region Dispose
		/// <summary>
		/// Libère les ressources non managées et éventuellement les ressources managées.
		/// </summary>
		public override void Dispose()
		{
			// Setting ConvertedProperty to null unsubscribes from its ModelPropertyModified and
			// nulls Converter and ConverterName through UpdateConverterInfos, before the explicit
			// resets below.
			this.ConvertedProperty = null;
			this.Converter = null;
			this.ConverterName = null;
			this.Parameter = null;

			// Base disposal runs last, after every change event for the cleared properties has
			// been raised.
			base.Dispose();
		}
		#endregion

		#region Variables locales

		#region ConvertedProperty
        /// <summary>
        /// La propriété convertie.
        /// </summary>
		protected ConvertedPropertyValueModel m_refConvertedProperty;
        #endregion

		#region Converter
        /// <summary>
        /// Le convertisseur.
        /// </summary>
		protected ExternalConvertersModel m_refConverter;
        #endregion

		#region ConverterName
        /// <summary>
        /// Le nom du convertisseur.
        /// </summary>
		protected string m_refConverterName;
        #endregion

		#region Parameter
        /// <summary>
        /// Le paramètre passé au convertisseur.
        /// </summary>
		protected string m_refParameter;
        #endregion
		#endregion
	}
	#endregion
}
