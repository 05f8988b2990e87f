/*
 * Trigger model with three settings, each with its own validate, hook and change-event plumbing:
 * an EventType (PartEnumType, Domain by default), an EventName string and a Source property value.
 * A setter first validates, then writes the field, runs the Handle hook, calls
 * NotifyPropertyChanged and raises the typed event. FillPropertiesFrom copies these settings from
 * another event trigger and clones Source with the supplied services locator. The two mashup
 * finalization overrides pass Source through the processing context and store whatever it returns.
 */
using SellaNex.MVVM.ViewModel;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Properties;
using SellaNex.Presentation.Model.MashUp;

namespace SellaNex.Presentation.Model.Triggers
{
	/// <summary>
	/// Defines an 'Event' trigger, which is raised when the experience sends the event whose
	/// name it waits for.
	/// </summary>
	public class EventTriggerModel : TriggerModel
	{
		#region EventType Property

		/// <summary>
		/// Gets or sets the EventType.
		/// </summary>
		public PartEnumType EventType
		{
			get
			{
				return m_eEventType;
			}
			set
			{
				PartEnumType refOldValue = m_eEventType;
				if (ValidateEventTypeChange(refOldValue, value))
				{
					m_eEventType = value;
					HandleEventTypeChanged(refOldValue, m_eEventType);
					NotifyPropertyChanged("EventType", refOldValue, value);
					RaiseEventTypeChanged(refOldValue, m_eEventType);
				}
			}
		}

		protected PartEnumType m_eEventType = PartEnumType.Domain;

		public event IFWPropertyChangedEventHandler<PartEnumType> EventTypeChanged;
		protected void RaiseEventTypeChanged(PartEnumType refOldValue, PartEnumType refNewValue)
		{
			if (this.EventTypeChanged != null)
			{
				this.EventTypeChanged(this, new IFWPropertyChangedEventArgs<PartEnumType>(refOldValue, refNewValue));
			}
		}

		#endregion

		#region EventName Property

		/// <summary>
		/// Gets or sets the EventName.
		/// </summary>
		public string EventName
		{
			get
			{
				return m_strEventName;
			}
			set
			{
				string refOldValue = m_strEventName;
				// String != compares contents, so assigning an equal string held in a different
				// instance changes nothing, while going from null to an empty string counts as a
				// change.
				if (ValidateEventNameChange(refOldValue, value))
				{
					m_strEventName = value;
					HandleEventNameChanged(refOldValue, m_strEventName);
					NotifyPropertyChanged("EventName", refOldValue, value);
					RaiseEventNameChanged(refOldValue, m_strEventName);
				}
			}
		}

		/// <summary>
		/// Null until it is set or copied from another trigger.
		/// </summary>
		protected string m_strEventName;

		public event IFWPropertyChangedEventHandler<string> EventNameChanged;
		protected void RaiseEventNameChanged(string refOldValue, string refNewValue)
		{
			if (this.EventNameChanged != null)
			{
				this.EventNameChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
			}
		}

		#endregion

		#region Source Property

		/// <summary>
		/// Gets or sets the Source.
		/// </summary>
		public PropertyValueModel Source
		{
			get
			{
				return m_refSource;
			}
			set
			{
				PropertyValueModel refOldValue = m_refSource;
				// The default check uses the != operator on PropertyValueModel, so assigning the
				// Source already held is dropped without events.
				if (ValidateSourceChange(refOldValue, value))
				{
					m_refSource = value;
					HandleSourceChanged(refOldValue, m_refSource);
					NotifyPropertyChanged("Source", refOldValue, value);
					RaiseSourceChanged(refOldValue, m_refSource);
				}
			}
		}

		protected PropertyValueModel m_refSource;

		public event IFWPropertyChangedEventHandler<PropertyValueModel> SourceChanged;
		protected void RaiseSourceChanged(PropertyValueModel refOldValue, PropertyValueModel refNewValue)
		{
			if (this.SourceChanged != null)
			{
				this.SourceChanged(this, new IFWPropertyChangedEventArgs<PropertyValueModel>(refOldValue, refNewValue));
			}
		}

		protected virtual bool ValidateSourceChange(PropertyValueModel refOldValue, PropertyValueModel refRequestedValue)
		{
			return (refOldValue != refRequestedValue);
		}

		protected virtual void HandleSourceChanged(PropertyValueModel refOldValue, PropertyValueModel refNewValue)
		{
		}

		#endregion

		#region TriggerModel Overrides

		#region Validation and Handling event

		/// <summary>
		/// These two checks sit apart from their properties but act the same way: overriding them
		/// can veto values, and the defaults only reject an unchanged value.
		/// </summary>
		protected virtual bool ValidateEventTypeChange(PartEnumType refOldValue, PartEnumType refRequestedValue)
		{
			return (refOldValue != refRequestedValue);
		}

		protected virtual bool ValidateEventNameChange(string refOldValue, string refRequestedValue)
		{
			return (refOldValue != refRequestedValue);
		}

		protected virtual void HandleEventTypeChanged(PartEnumType refOldValue, PartEnumType refNewValue)
		{
		}

		protected virtual void HandleEventNameChanged(string refOldValue, string refNewValue)
		{
		}

		#endregion

		protected override void FillPropertiesFrom(object refObj, IIFWServicesLocator refServicesLocator)
		{
			base.FillPropertiesFrom(refObj, refServicesLocator);

			if (refObj is EventTriggerModel)
			{
				EventTriggerModel src = refObj as EventTriggerModel;

				// EventName and EventType are copied through their setters, so each raises change
				// events only when it differs.
				this.EventName = src.EventName;
				this.EventType = src.EventType;

				// A null Source on the other trigger leaves this trigger's existing Source in
				// place rather than clearing it; otherwise a clone made with the given locator is
				// stored instead of the other trigger's own instance.
				if (src.Source != null)
				{
					this.Source = src.Source.Clone(refServicesLocator) as PropertyValueModel;
				}
			}
		}

		internal override void FinalizeMashupBuilderProcessing(MashupBuilderProcessingContext refContext)
		{
			base.FinalizeMashupBuilderProcessing(refContext);

			// Runs after the base finalization; the returned value replaces Source through the
			// setter, so the Source events fire only if the context hands back a different object.
			Source = refContext.ProcessPropertyValue(Source);
		}

		internal override void FinalizeMashupInjectorProcessing(MashupInjectorProcessingContext refContext)
		{
			base.FinalizeMashupInjectorProcessing(refContext);

			// Same replacement as the builder path, using the injector context.
			Source = refContext.ProcessPropertyValue(Source);
		}

		#endregion
	}
}
