/*
 * Exposes one named layer property of a space as an editable design property, tracking two values.
 * The model value comes from a Core property on the space's layer named "Middle". The current
 * value is read from the library item shown by the owning screen's middle layer. Changes of
 * definition, owner or owner model re-resolve which PropertyModel and library item are watched,
 * moving event subscriptions from the old objects to the new ones. SetValue writes into every
 * layer of the space while m_bIgnorePropertyChanges keeps model events from overwriting Value
 * mid-write.
 */
using System;
using System.Linq;
using SellaNex.Assets.Common;
using SellaNex.Assets.Visuals;
using SellaNex.MVVM.ViewModel;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Properties;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.Presentation.Visuals.Screen;
using SellaNex.Presentation.ViewModel;
using System.ComponentModel;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Assets.Composites;
using System.Collections.Generic;
using System.Linq.Expressions;

namespace SellaNex.Composer.Common
{
	/// <summary>
	/// The definition must be a DesignSpaceLayersPropertyDefinitionVM; its LayerPropertyName is the
	/// key used to find the layer property and to read the library item property.
	/// </summary>
	public class DesignSpaceLayersPropertyVM : DesignDotNetPropertyVM
	{
		#region Fields
		//-----------------------------------------------------------------------//

		protected bool m_bIgnorePropertyChanges;

		//-----------------------------------------------------------------------//
		#endregion

		#region Properties
		//-----------------------------------------------------------------------//

		protected IFWAbstractLibraryItem m_refLibraryItem;
		public IFWAbstractLibraryItem LibraryItem
		{
			get { return m_refLibraryItem; }
			// Order matters: the handler moves subscriptions and refreshes CurrentValue first,
			// then the plain notification fires, then the typed event with both old and new items.
			// Assigning the same reference returns early and raises nothing.
			set
			{
				var refOldValue = m_refLibraryItem;
				if (m_refLibraryItem == value)
					return;

				m_refLibraryItem = value;
				this.HandleLibraryItemChanged(refOldValue, m_refLibraryItem);
				this.NotifyPropertyChanged("LibraryItem");
				this.RaiseLibraryItemChanged(refOldValue, m_refLibraryItem);
			}
		}
		public event IFWPropertyChangedEventHandler<IFWAbstractLibraryItem> LibraryItemChanged;
		protected void RaiseLibraryItemChanged(IFWAbstractLibraryItem refOldValue, IFWAbstractLibraryItem refNewValue)
		{
			// With no subscribers the event is null, so invoking it unchecked would throw.
			if (LibraryItemChanged != null)
				this.LibraryItemChanged(this, new IFWPropertyChangedEventArgs<IFWAbstractLibraryItem>(refOldValue, refNewValue));
		}

		//-----------------------------------------------------------------------//

		protected PropertyModel m_refMainLayerPropertyModel;
		public PropertyModel MainLayerPropertyModel
		{
			get { return m_refMainLayerPropertyModel; }
			// Same order as LibraryItem: the handler re-subscribes ValueChanged and refreshes
			// Value before either notification is raised.
			set
			{
				var refOldValue = m_refMainLayerPropertyModel;
				if (m_refMainLayerPropertyModel == value)
					return;

				m_refMainLayerPropertyModel = value;
				this.HandleMainLayerPropertyModelChanged(refOldValue, m_refMainLayerPropertyModel);
				this.NotifyPropertyChanged("MainLayerPropertyModel");
				this.RaiseMainLayerPropertyModelChanged(refOldValue, m_refMainLayerPropertyModel);
			}
		}
		public event IFWPropertyChangedEventHandler<PropertyModel> MainLayerPropertyModelChanged;
		protected void RaiseMainLayerPropertyModelChanged(PropertyModel refOldValue, PropertyModel refNewValue)
		{
			if (MainLayerPropertyModelChanged != null)
				this.MainLayerPropertyModelChanged(this, new IFWPropertyChangedEventArgs<PropertyModel>(refOldValue, refNewValue));
		}

		//-----------------------------------------------------------------------//
		#endregion

		#region Construction and Initialization
		//-----------------------------------------------------------------------//

		public DesignSpaceLayersPropertyVM(IIFWServicesLocator refServicesLocator, IFWCompositeVM refOwner, CompositeModel refOwnerModel, DesignPropertyDefinitionVM refDefinition)
			: base(refServicesLocator, refOwner, refOwnerModel, refDefinition)
		{

		}

		//-----------------------------------------------------------------------//

		protected override void HandleDefinitionChanged(DesignNamedValueDefinitionVM refOldValue, DesignNamedValueDefinitionVM refNewValue)
		{
			base.HandleDefinitionChanged(refOldValue, refNewValue);

			// A null definition is accepted; any other type throws, since later casts to
			// DesignSpaceLayersPropertyDefinitionVM rely on it.
			if (refNewValue != null)
			{
				if (!(refNewValue is DesignSpaceLayersPropertyDefinitionVM))
				{
					throw new Exception("The definition should be a DesignSpaceLayersPropertyDefinitionVM !");
				}
			}

			// The library item is resolved before CurrentValue is read from it, and the layer
			// property is found before Value is rebuilt from it.
			this.UpdateLibraryItem();
			this.UpdateCurrentValue();
			this.UpdateModelProperty();
			this.UpdateValueFromModel();
		}
      
		protected override void HandleOwnerChanged(IFWCompositeVM refOldValue, IFWCompositeVM refNewValue)
		{
			base.HandleOwnerChanged(refOldValue, refNewValue);

			// A new owner can be a different screen, so the library item is resolved again; owners
			// that are not a ScreenVM clear it.
			this.UpdateLibraryItem();
		}
		protected override void HandleOwnerModelChanged(CompositeModel refOldValue, CompositeModel refNewValue)
		{
			// Handlers are detached from the old space's middle layer before the base switches the
			// model, so add and remove events from that layer stop updating this property.
			var oldSpace = refOldValue as SpaceModel;
			if (oldSpace != null)
			{
				LayerModel layer = this.GetMiddleLayer(oldSpace);
				if (layer != null)
				{
					if (layer.Properties != null)
					{
						layer.Properties.ItemAdded -= new System.EventHandler<SellaNex.Events.IFWGenericEventArgs<object>>(this.OnLayerPropertiesItemAdded);
						layer.Properties.ItemRemoved -= new System.EventHandler<SellaNex.Events.IFWGenericEventArgs<object>>(this.OnLayerPropertiesItemRemoved);
					}
				}
			}

			base.HandleOwnerModelChanged(refOldValue, refNewValue);

			// The new middle layer's add and remove events keep MainLayerPropertyModel in step
			// when the matching property is created or deleted later.
			var newSpace = refNewValue as SpaceModel;
			if (newSpace != null)
			{
				LayerModel layer = this.GetMiddleLayer(newSpace);
				if (layer != null)
				{
					if (layer.Properties != null)
					{
						layer.Properties.ItemAdded += new System.EventHandler<SellaNex.Events.IFWGenericEventArgs<object>>(this.OnLayerPropertiesItemAdded);
						layer.Properties.ItemRemoved += new System.EventHandler<SellaNex.Events.IFWGenericEventArgs<object>>(this.OnLayerPropertiesItemRemoved);
					}
				}
			}

			this.UpdateModelProperty();
			this.UpdateValueFromModel();
		}
      
		protected virtual void HandleMainLayerPropertyModelChanged(PropertyModel refOldValue, PropertyModel refNewValue)
		{
			if (refOldValue != null)
			{
				// Detaching matters because the old PropertyModel may outlive this link and would
				// otherwise keep calling UpdateValueFromModel.
				refOldValue.ValueChanged -= new IFWPropertyChangedEventHandler<PropertyValueModel>(this.OnPropertyModelValueChanged);
			}

			if (refNewValue != null)
			{
				refNewValue.ValueChanged += new IFWPropertyChangedEventHandler<PropertyValueModel>(this.OnPropertyModelValueChanged);
			}

			this.UpdateValueFromModel();
		}
		protected virtual void HandleLibraryItemChanged(IFWAbstractLibraryItem refOldValue, IFWAbstractLibraryItem refNewValue)
		{
			if (refOldValue != null)
			{
				// The reference is released under the same key that AddReference used when the
				// item was attached.
				refOldValue.PropertyChanged -= this.OnLibraryItemPropertyChanged;
				refOldValue.RemoveReference("DSLP_LI");
			}

			if (refNewValue != null)
			{
				refNewValue.AddReference("DSLP_LI");
				refNewValue.PropertyChanged += this.OnLibraryItemPropertyChanged;
			}

			this.UpdateCurrentValue();
		}

		//-----------------------------------------------------------------------//
		#endregion

		#region Methods
		//-----------------------------------------------------------------------//
		protected void UpdateModelProperty()
		{
			// Stays null when the owner model is not a space, has no middle layer, or holds no
			// matching Core property; the setter then detaches from any previous model.
			PropertyModel newMainLayerPropertyModel = null;

			if (this.OwnerModel != null && this.Definition != null)
			{
				LayerModel layer = this.GetMiddleLayer(this.OwnerModel as SpaceModel);

				if (layer != null)
				{
					// Only the first property whose name equals LayerPropertyName and whose Type
					// is Core is taken.
					newMainLayerPropertyModel = layer.Properties.FirstOrDefault(item => item.Name == (this.Definition as DesignSpaceLayersPropertyDefinitionVM).LayerPropertyName
									&& item.Type == PartEnumType.Core);
				}
			}

			this.MainLayerPropertyModel = newMainLayerPropertyModel;
		}

		protected void UpdateValueFromModel()
		{
			if (!m_bIgnorePropertyChanges)
			{
				if (this.Owner != null && this.Definition != null)
				{
					// When the property exists but its value is not a ValuePropertyValueModel,
					// Value is left unchanged; a missing property yields DesignDefaultValueVM.
					if (this.MainLayerPropertyModel != null)
					{
						if (this.MainLayerPropertyModel.Value is ValuePropertyValueModel)
						{
							var valueProperty = this.MainLayerPropertyModel.Value as ValuePropertyValueModel;
							var valueDesignProperty = new DesignExplicityValueVM(this.ConvertValue(valueProperty.ExplicitValue));
							this.Value = valueDesignProperty;
						}
					}
					else
					{
						this.Value = new DesignDefaultValueVM();
					}
				}
				else
				{
					// Without an owner or definition there is nothing to show, so Value is
					// cleared.
					this.Value = null;
				}
			}
		}
		protected void UpdateLibraryItem()
		{
			// Only a ScreenVM with a middle layer supplies a library item, namely that layer's
			// View.
			var screen = this.Owner as ScreenVM;
			if (screen != null && screen.MiddleLayer != null)
			{
				this.LibraryItem = screen.MiddleLayer.View;
			}
			else
			{
				this.LibraryItem = null;
			}
		}
		protected void UpdateCurrentValue()
		{
			// If the definition or library item is missing, CurrentValue keeps its previous value;
			// a failed lookup sets it to null.
			if (this.Definition != null && this.LibraryItem != null)
			{
				var definition = this.Definition as DesignSpaceLayersPropertyDefinitionVM;
				object val = null;
				if (LibraryItem.GetProperty(definition.LayerPropertyName, out val))
				{
					this.CurrentValue = val;
				}
				else
				{
					this.CurrentValue = null;
				}
			}
		}
		/// <summary>
		/// Replaces the layer's matching Core property. If none exists, one is first created from
		/// CurrentValue. The existing one is then cleared and removed, and a new one is added only
		/// for a non-null value. A null value leaves the layer without the property.
		/// </summary>
		protected void SetValueInLayer(LayerModel layer, object value)
		{
			var definition = this.Definition as DesignSpaceLayersPropertyDefinitionVM;

			var existingProperty = layer.Properties.Where(item => item.Name == definition.LayerPropertyName
								&& item.Type == PartEnumType.Core).FirstOrDefault();

			if (existingProperty == null)
			{
				var valueToSet = this.ConvertValueToPropertyValueModel(this.CurrentValue);
				existingProperty = new PropertyModel();
				existingProperty.Name = definition.LayerPropertyName;
				existingProperty.Type = PartEnumType.Core;
				layer.Properties.Add(existingProperty);
				// Value is assigned after Add, so an ItemAdded handler sees the property before
				// its value is set.
				existingProperty.Value = valueToSet;
			}

			existingProperty.Value = null;
			layer.Properties.Remove(existingProperty);

			if (value != null)
			{
				var valueToSet = this.ConvertValueToPropertyValueModel(value);
				var newProperty = new PropertyModel();
				newProperty.Name = definition.LayerPropertyName;
				newProperty.Type = PartEnumType.Core;
				layer.Properties.Add(newProperty);
				newProperty.Value = valueToSet;
			}
		}

		/// <summary>
		/// Returns the first layer whose name is exactly "Middle", or null when the space, its
		/// layer list, or such a layer is missing.
		/// </summary>
		protected LayerModel GetMiddleLayer(SpaceModel space)
		{
			if (space == null)
				return null;

			if (space.Layers == null)
				return null;

			return space.Layers.FirstOrDefault(layer => layer.Name == "Middle");
		}

		protected void OnLayerPropertiesItemAdded(object sender, SellaNex.Events.IFWGenericEventArgs<object> e)
		{
			// Only an added Core property named LayerPropertyName becomes the watched model; other
			// additions are ignored.
			PropertyModel addedProperty = e.Param as PropertyModel;
			var definition = this.Definition as DesignSpaceLayersPropertyDefinitionVM;

			if (addedProperty.Name == definition.LayerPropertyName && addedProperty.Type == PartEnumType.Core)
			{
				this.MainLayerPropertyModel = addedProperty;
			}
		}
		protected void OnLayerPropertiesItemRemoved(object sender, SellaNex.Events.IFWGenericEventArgs<object> e)
		{
			PropertyModel removedProperty = e.Param as PropertyModel;
			var definition = this.Definition as DesignSpaceLayersPropertyDefinitionVM;

			// Removing the watched property clears MainLayerPropertyModel, which detaches its
			// ValueChanged handler.
			if (removedProperty.Name == definition.LayerPropertyName && removedProperty.Type == PartEnumType.Core)
			{
				this.MainLayerPropertyModel = null;
			}
		}

		protected void OnPropertyModelValueChanged(object sender, IFWPropertyChangedEventArgs<PropertyValueModel> args)
		{
			this.UpdateValueFromModel();
		}
		/// <summary>
		/// The library item reports changes by name; only the definition's LayerPropertyName
		/// triggers a re-read of CurrentValue.
		/// </summary>
		protected void OnLibraryItemPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (this.Definition != null)
			{
				var definition = this.Definition as DesignSpaceLayersPropertyDefinitionVM;
				if (e.PropertyName == definition.LayerPropertyName)
				{
					this.UpdateCurrentValue();
				}
			}
		}

		//-----------------------------------------------------------------------//
		#endregion

		#region Public interface
		//-----------------------------------------------------------------------//

		public override void SetValue(DesignValueVM refProperty)
		{
			// Invalid values, owner models that are not spaces, and value types other than
			// explicit or default are ignored without writing anything.
			if (CheckValueValid(refProperty))
			{
				var space = this.OwnerModel as SpaceModel;
				if (space == null)
					return;

				this.m_bIgnorePropertyChanges = true;

				// Every layer of the space is written, not only the middle one; Value is set to
				// the same object on each pass.
				foreach (var layer in space.Layers)
				{
					if (refProperty is DesignExplicityValueVM)
					{
						this.Value = refProperty;
						this.SetValueInLayer(layer, (refProperty as DesignExplicityValueVM).ExplicitValue);


					}
					else if (refProperty is DesignDefaultValueVM)
					{
						this.Value = refProperty;
						this.SetValueInLayer(layer, null);
					}
				}
				// Cleared here so later model events update Value again.
				this.m_bIgnorePropertyChanges = false;
			}

			return;
		}

		public override void PerformPropertyRemoving()
		{
			// Always throws, so this property cannot be deleted through the removal path.
			throw new Exception("Cannot remove this property.");
		}

		public override void Dispose()
		{
			// Clearing both properties runs their change handlers, which detach events and release
			// the library item reference before the base disposes.
			this.MainLayerPropertyModel = null;
			this.LibraryItem = null;
			base.Dispose();
		}

		//-----------------------------------------------------------------------//
		#endregion
	}
}
