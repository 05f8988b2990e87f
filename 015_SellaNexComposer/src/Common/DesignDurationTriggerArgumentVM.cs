/*
 * Keeps a trigger's duration argument in two-way sync with the editor's design value: the timeout,
 * delay or interval, depending on which trigger model owns it. Model changes arrive through
 * ModelPropertyModified, subscribed in HandleOwnerChanged, and rebuild Value via
 * UpdateValueFromModel. Design value changes flow through HandleValueChanged into
 * UpdateModelFromValue, which builds a new PropertyValueModel and assigns it to the trigger. Two
 * flags stop each direction's write from echoing back through the other handler. For trigger types
 * other than the three handled here, nothing is written and Value falls back to a default.
 */
using SellaNex.Composer.Contracts.Services;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.Presentation.Model.CMS;
using SellaNex.Presentation.Model.Contracts;
using SellaNex.Presentation.Model.Model.Properties;
using SellaNex.Presentation.Model.Properties;
using SellaNex.Presentation.Model.Resources;
using SellaNex.Presentation.Model.Triggers;
using SellaNex.Presentation.Model.Uris;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.ServicesLocator.Interfaces;
using System;
using System.Globalization;

namespace SellaNex.Composer.Common
{
	public class DesignDurationTriggerArgumentVM : DesignTriggerArgumentVM
	{

		/// <summary>
		/// Raised while Value is being rebuilt from the model, so HandleValueChanged does not write
		/// the same value straight back into the model.
		/// </summary>
		protected bool m_bIgnoreDesignValueChanged = false;
		/// <summary>
		/// Raised while a new PropertyValueModel is pushed into the trigger or SetValue runs, so
		/// the resulting ModelPropertyModified is not turned back into a new Value.
		/// </summary>
		protected bool m_bIgnoreModelValueChanged = false;

		public DesignDurationTriggerArgumentVM(IIFWServicesLocator refServicesLocator, DesignTriggerVM refOwner, DesignTriggerArgumentDefinitionVM refDefinition) : base(refServicesLocator, refOwner, refDefinition)
		{

		}


		/// <summary>
		/// Reacts only to changes that touch the duration property: the source is the current value
		/// model, a descendant of it in the tree, or the trigger itself reporting that property's
		/// name, e.g. a TimerTriggerModel raising "Interval" after its Interval is replaced.
		/// </summary>
		private void OnModelPropertyModified(IFWTreeViewModel refSource, SellaNex.Presentation.Model.Common.ModelPropertyModifiedEventArgs refArgs)
		{
			string strProp = "";
			IFWTreeViewModel model = null;
			if (!m_bIgnoreModelValueChanged)
			{
				if (Owner != null && Owner.Model != null)
				{
					if (Owner.Model is InactivityTriggerModel)
					{
						model = (Owner.Model as InactivityTriggerModel).TimeoutInSeconds;
						strProp = "TimeoutInSeconds";
					}
					else if (Owner.Model is UserActivityTriggerModel)
					{
						model = (Owner.Model as UserActivityTriggerModel).DelayInSeconds;
						strProp = "DelayInSeconds";
					}
					else if (Owner.Model is TimerTriggerModel)
					{
						model = (Owner.Model as TimerTriggerModel).Interval;
						strProp = "Interval";
					}
					if (model != null)
					{
						if (model == refArgs.OriginalSource || model.IsTreeAncestorOf(refArgs.OriginalSource) || (refArgs.OriginalSource == Owner.Model && strProp == refArgs.PropertyName))
						{
							m_bIgnoreDesignValueChanged = true;
							UpdateValueFromModel();
							m_bIgnoreDesignValueChanged = false;
						}
					}
				}
			}

		}

		/// <summary>
		/// Moves the ModelPropertyModified subscription from the old owner's model to the new one,
		/// so only the current trigger drives this argument, then loads Value from the new model;
		/// with a null owner Value becomes the default.
		/// </summary>
		protected override void HandleOwnerChanged(DesignTriggerVM refOldValue, DesignTriggerVM refNewValue)
		{
			base.HandleOwnerChanged(refOldValue, refNewValue);

			if (refOldValue != null && refOldValue.Model != null)
			{
				refOldValue.Model.ModelPropertyModified -= OnModelPropertyModified;
			}

			if (refNewValue != null && refNewValue.Model != null)
			{
				refNewValue.Model.ModelPropertyModified += OnModelPropertyModified;
			}

			m_bIgnoreDesignValueChanged = true;
			UpdateValueFromModel();
			m_bIgnoreDesignValueChanged = false;

		}


		/// <summary>
		/// Only changes not made by UpdateValueFromModel reach the model; rebuilds from the model
		/// are filtered out by m_bIgnoreDesignValueChanged.
		/// </summary>
		protected override void HandleValueChanged(DesignValueVM refOldValue, DesignValueVM refNewValue)
		{
			base.HandleValueChanged(refOldValue, refNewValue);
			if (!m_bIgnoreDesignValueChanged)
			{
				UpdateModelFromValue();
			}

		}

		protected override void HandleDefinitionChanged(DesignNamedValueDefinitionVM refOldValue, DesignNamedValueDefinitionVM refNewValue)
		{
			base.HandleDefinitionChanged(refOldValue, refNewValue);

			// Value is reread from the model with the new definition in place.
			UpdateValueFromModel();
		}

		/// <summary>
		/// Maps the trigger's current PropertyValueModel to the matching design value by checking
		/// types in order. A missing owner, an unrecognised type or a converted model with no known
		/// converter definition leaves bValueSet false and yields DesignDefaultValueVM.
		/// </summary>
		protected void UpdateValueFromModel()
		{
			m_bIgnoreDesignValueChanged = true;
			bool bValueSet = false;

			if (Owner != null)
			{

				PropertyValueModel model = null;
				if (Owner.Model is InactivityTriggerModel)
				{
					model = (Owner.Model as InactivityTriggerModel).TimeoutInSeconds;

				}
				else if (Owner.Model is UserActivityTriggerModel)
				{
					model = (Owner.Model as UserActivityTriggerModel).DelayInSeconds;
				}
				else if (Owner.Model is TimerTriggerModel)
				{
					model = (Owner.Model as TimerTriggerModel).Interval;
				}
				if (model != null)
				{
					if (model is ValuePropertyValueModel)
					{
						string strExplicitValue = (model as ValuePropertyValueModel).ExplicitValue;
						// Explicit values are stored as strings; ConvertValue turns the string
						// into the value the editor shows.
						Value = new DesignExplicityValueVM(ConvertValue(strExplicitValue));
						bValueSet = true;
					}
					else if (model is ResourcePropertyValueModel)
					{
						ResourceModel res = (model as ResourcePropertyValueModel).Resource;
						Value = new DesignResourceValueVM(res);
						bValueSet = true;
					}
					else if (model is CMSResourcePropertyValueModel)
					{
						CMSResourceModel res = (model as CMSResourcePropertyValueModel).CMSResource;
						Value = new DesignCmsResourceValueVM(res);
						bValueSet = true;
					}
					else if (model is DataUriValueModel)
					{
						Value = new DesignDataUriValueVM(model as DataUriValueModel);
						bValueSet = true;
					}
					else if (model is LocalUriValueModel)
					{
						Value = new DesignLocalUriValueVM(model as LocalUriValueModel);
						bValueSet = true;
					}
					else if (model is ConvertedPropertyValueModel)
					{
						ConvertedPropertyValueModel bindingModel = model as ConvertedPropertyValueModel;
						DesignConverterDefinitionVM refDefinition = this.ServicesLocator.Resolve<IPresentationService>().PresentationDefinition.GetConverterDefinitionFromConvertedPropertyValueModel(bindingModel);
						if (refDefinition != null)
						{
							Value = new DesignConverterBindingValueVM(refDefinition, bindingModel);
							bValueSet = true;
						}
					}
					else if (model is VisualPropertyValueModel)
					{
						VisualModel visualModel = (model as VisualPropertyValueModel).Composite;
						string s = (model as VisualPropertyValueModel).PropertyPath;
						Value = new DesignCompositeBindingValueVM(visualModel, s);
						bValueSet = true;
					}
					else if (model is ExternalAssetPropertyValueModel)
					{

						var extAsset = (model as ExternalAssetPropertyValueModel).Composite;

						string pPath = (model as ExternalAssetPropertyValueModel).PropertyPath;


						// External asset paths are stored without the "DomainComponent/" prefix
						// but shown with it, so "Timeout" appears as "DomainComponent/Timeout";
						// UpdateModelFromValue strips the prefix again.
						Value = new DesignCompositeBindingValueVM(extAsset, "DomainComponent/" + pPath);
						bValueSet = true;
					}
					else if (model is BindingPropertyValueModel)
					{
						string strPath = (model as BindingPropertyValueModel).PropertyPath;
						Value = new DesignContextPropertyFetchingValueVM(strPath);
						bValueSet = true;
					}

				}
			}
			if (!bValueSet)
			{
				Value = new DesignDefaultValueVM();
			}



			m_bIgnoreDesignValueChanged = false;
			UpdateBindingSummaryProvider();

		}
		/// <summary>
		/// Builds a PropertyValueModel from Value and assigns it to the duration property of
		/// whichever of the three trigger types owns this argument. A DesignDefaultValueVM or any
		/// other unlisted value type yields no model, so the trigger keeps its previous value.
		/// </summary>
		protected void UpdateModelFromValue()
		{
			m_bIgnoreModelValueChanged = true;
			if (Owner != null)
			{
				PropertyValueModel refModel = null;
				if (Value is DesignExplicityValueVM)
				{
					refModel = new ValuePropertyValueModel()
					{
						ExplicitValue = Convert.ToString((Value as DesignExplicityValueVM).ExplicitValue, CultureInfo.InvariantCulture)
					};
				}
				else if (Value is DesignResourceValueVM)
				{
					refModel = new ResourcePropertyValueModel()
					{
						Resource = (Value as DesignResourceValueVM).Resource
					};
				}
				else if (Value is DesignCmsResourceValueVM)
				{
					refModel = new CMSResourcePropertyValueModel()
					{
						CMSResource = (Value as DesignCmsResourceValueVM).Resource
					};
				}
				else if (Value is DesignDataUriValueVM)
				{
					// Uri and converter models are taken directly from the view model rather than
					// newly created.
					refModel = (Value as DesignDataUriValueVM).DataUri;
				}
				else if (Value is DesignLocalUriValueVM)
				{
					refModel = (Value as DesignLocalUriValueVM).LocalUri;
				}
				else if (Value is DesignConverterBindingValueVM)
				{
					ConvertedPropertyValueModel newBindingModel = (Value as DesignConverterBindingValueVM).Model;
					refModel = newBindingModel;

				}
				else if (Value is DesignCompositeBindingValueVM)
				{
					if ((Value as DesignCompositeBindingValueVM).Source is VisualModel)
					{
						refModel = new VisualPropertyValueModel()
						{
							PropertyPath = (Value as DesignCompositeBindingValueVM).PropertyPath,
							Composite = (Value as DesignCompositeBindingValueVM).Source as VisualModel
						};

					}
					else if ((Value as DesignCompositeBindingValueVM).Source is ExternalAssetModel)
					{
						string path = (Value as DesignCompositeBindingValueVM).PropertyPath;
						// Reverses the prefix added in UpdateValueFromModel; a path without the
						// prefix is kept unchanged.
						if (path.StartsWith("DomainComponent/"))
						{
							path = path.Substring("DomainComponent/".Length);
						}

						refModel = new ExternalAssetPropertyValueModel()
						{
							PropertyPath = path,
							Composite = (Value as DesignCompositeBindingValueVM).Source as ExternalAssetModel
						};

					}
					else
					{
						// Only VisualModel and ExternalAssetModel sources can be stored; any other
						// source throws before the trigger is changed.
						throw new Exception("Invalid binding source");
					}


				}
				else if (Value is DesignContextPropertyFetchingValueVM)
				{
					BindingPropertyValueModel bindingModel = new BindingPropertyValueModel()
					{
						PropertyPath = (Value as DesignContextPropertyFetchingValueVM).PropertyPath
					};
					bindingModel.BindingOriginalString = "current://" + bindingModel.PropertyPath;
					refModel = bindingModel;
				}

				if (refModel != null)
				{
					// The new model gets this argument's services locator before it is attached to
					// the trigger.
					refModel.ServicesLocator = ServicesLocator;
					if (Owner.Model is InactivityTriggerModel)
					{
						(Owner.Model as InactivityTriggerModel).TimeoutInSeconds = refModel;

					}
					else if (Owner.Model is UserActivityTriggerModel)
					{
						(Owner.Model as UserActivityTriggerModel).DelayInSeconds = refModel;
					}
					else if (Owner.Model is TimerTriggerModel)
					{
						(Owner.Model as TimerTriggerModel).Interval = refModel;
					}
				}
			}
			m_bIgnoreModelValueChanged = false;
			UpdateBindingSummaryProvider();
		}

		/// <summary>
		/// Accepts a value only if CheckValueValid passes; a DesignDefaultValueVM request is
		/// replaced by GetDefaultValue(). While Value is set, m_bIgnoreModelValueChanged keeps
		/// model notifications from rebuilding Value.
		/// </summary>
		public override void SetValue(DesignValueVM refValue)
		{
			if (CheckValueValid(refValue))
			{
				m_bIgnoreModelValueChanged = true;
				if (refValue is DesignDefaultValueVM)
				{
					Value = GetDefaultValue();
				}
				else
				{
					Value = refValue;
				}
				m_bIgnoreModelValueChanged = false;
			}
		}

		public override TriggerArgumentEditor CreateTriggerArgumentEditor()
		{
			return new DurationTriggerArgumentEditor(ServicesLocator, this);
		}

		/// <summary>
		/// The owning trigger's model serves as context, or null when there is no owner.
		/// </summary>
		public override SellaNex.Presentation.Model.Common.AbstractModel GetContextModel()
		{
			if (Owner != null)
			{
				return Owner.Model;
			}

			return null;
		}


	}

}
