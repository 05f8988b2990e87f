using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Model.Properties;
using SellaNex.Presentation.Model.Model.ReferenceContext;
using SellaNex.Presentation.Model.Model.Templates.Asset.Actions;
using SellaNex.Presentation.Model.MashUp;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.ServicesLocator.Interfaces;
using System;
using System.Linq;

namespace SellaNex.Presentation.Model.Properties
{
/// <summary>
/// Use this model to define a Property.
/// L’ensemble des propriétés d’un composant sont organisées en séries nommées Properties.
/// Une Property contient plusieurs propriétés. Par exemple, la série Property Organisation contient les propriétés pièce, étape, 
/// processus, etc. Les propriétés peuvent être de plusieurs types comme des données, des couleurs ou des URL d’images. 
/// Chaque type a sa valeur par défaut et les valeurs de plusieurs propriétés peuvent être liées.
/// </summary>
public partial class PropertyModel
{
public PropertyModel() : base()
{
	// Data changes raised by the value subtree are caught here and reflected into RuntimeData;
	// Dispose removes this handler.
	AddTreeEventHandler(PropertyValueModel.DataChangedTreeEvent, new IFWTreeEventHandler<IFWTreeEventArgs<object>>(OnAnyDataChanged));
}

protected void OnAnyDataChanged(IFWTreeViewModel refSource, IFWTreeEventArgs<object> e)
{
	RuntimeData = e.Param;
	// Propagation stops at this property, so the value's data change does not travel further up
	// the tree; RuntimeDataChanged is not routed either.
	e.IsPropagating = false;
}

/// <summary>
/// Checks whether the specified new value is different from the current one.
/// This is a good opportunity to check for specific cases where we would not want
/// to change the property to the specified value.
/// </summary>
/// <param name="refOldValue">Current value of the Type.</param>
/// <param name="refRequestedValue">Requested new value of the Type.</param>
/// <returns>True if the new property value is accepted and should be applied.</returns>
protected virtual bool ValidateTypeChange(PartEnumType refOldValue, PartEnumType refRequestedValue)
{
	// The only rule is inequality, so assigning the current type is a no-op that runs no handler
	// and raises no event.
	return (refOldValue != refRequestedValue);
}

/// <summary>
/// Checks whether the specified new value is different from the current one.
/// This is a good opportunity to check for specific cases where we would not want
/// to change the property to the specified value.
/// </summary>
/// <param name="refOldValue">Current value of the Name.</param>
/// <param name="refRequestedValue">Requested new value of the Name.</param>
/// <returns>True if the new property value is accepted and should be applied.</returns>
protected virtual bool ValidateNameChange(string refOldValue, string refRequestedValue)
{
	// String inequality compares contents, so assigning an equal string that is a different
	// instance is ignored.
	return (refOldValue != refRequestedValue);
}

/// <summary>
/// Checks whether the specified new value is different from the current one.
/// This is a good opportunity to check for specific cases where we would not want
/// to change the property to the specified value.
/// </summary>
/// <param name="refOldValue">Current value of the Value.</param>
/// <param name="refRequestedValue">Requested new value of the Value.</param>
/// <returns>True if the new property value is accepted and should be applied.</returns>
protected virtual bool ValidateValueChange(PropertyValueModel refOldValue, PropertyValueModel refRequestedValue)
{
	// PropertyValueModel is compared by reference, so only a different instance is accepted, even
	// if its contents are equal.
	return (refOldValue != refRequestedValue);
}

/// <summary>
/// Updates the local reference context according to the change.
/// </summary>
/// <param name="refOldValue">Current value of the Type.</param>
/// <param name="refNewValue">New value of the Type.</param>
protected virtual void HandleTypeChanged(PartEnumType refOldValue, PartEnumType refNewValue)
{
	UpdateLocalReferenceContext();
}

/// <summary>
/// Updates the local reference context according to the change.
/// </summary>
/// <param name="refOldValue">Current value of the Name.</param>
/// <param name="refNewValue">New value of the Name.</param>
protected virtual void HandleNameChanged(string refOldValue, string refNewValue)
{
	UpdateLocalReferenceContext();
}

/// <summary>
/// Updates children as needed, according to the change, along with their reference context
/// and the local reference context.
/// </summary>
/// <param name="refOldValue">Current value of the Value.</param>
/// <param name="refNewValue">New value of the Value.</param>
protected virtual void HandleValueChanged(PropertyValueModel refOldValue, PropertyValueModel refNewValue)
{
	// Dispose old children
	if (refOldValue != null)
	{
		// Un-inherit the reference context
		refOldValue.UnsetInheritedReferenceContext();

		// The old value is detached in this order: first its inherited context is removed, then
		// this property is removed as a referencer, and then it is asked to unreference itself.
		refOldValue.RemoveReferencer(this);
		refOldValue.RequestUnreferenceModel(null);
	}

	// Setup new ones
	if (refNewValue != null)
	{
		refNewValue.AddReferencer(this);
		// The services locator is set before the reference context is inherited, so the value
		// already has its services when the context is applied.
		refNewValue.ServicesLocator = ServicesLocator;

        // Set the reference context based on this model's
        refNewValue.SetInheritedReferenceContext(ReferenceContext);

		// This assignment raises RuntimeDataChanged. Setting Value to null leaves RuntimeData at
		// its previous value.
		RuntimeData = refNewValue.Data;
	}

	// The local context is recomputed after every change, because its presence depends on the
	// concrete type of the value.
	UpdateLocalReferenceContext();
}

/// <summary>
/// Makes sure the reference context is set up properly for this model.
/// This method updates local reference contexts for children.
/// </summary>
protected override void HandleAnyAncestorChanged()
{
	base.HandleAnyAncestorChanged();

	UpdateLocalReferenceContext();
}

/// <summary>
/// Updates local reference context according to current children.
/// </summary>
protected override void HandleReferenceContextChanged(SellaNex.Presentation.Model.Model.ReferenceContext.ReferenceContext refOldValue, SellaNex.Presentation.Model.Model.ReferenceContext.ReferenceContext refNewValue)
{
	base.HandleReferenceContextChanged(refOldValue, refNewValue);

	// Set value reference context
	if (Value != null)
	{
		// Only the value inherits the new context; the local reference context is handled
		// separately in UpdateLocalReferenceContext.
		Value.SetInheritedReferenceContext(refNewValue);
	}
}

/// <summary>
/// Fills this model with the information found in the specified object.
/// </summary>
/// <param name="refObj">The object from which data must be extracted.</param>
/// <param name="refServicesLocator">Services locator to copy. Can be null.</param>
protected override void FillPropertiesFrom(object refObj, IIFWServicesLocator refServicesLocator)
{
	base.FillPropertiesFrom(refObj, refServicesLocator);

	if (refObj is PropertyModel)
	{
		PropertyModel refProperty = refObj as PropertyModel;
		Name = refProperty.Name;
		// The name is copied before the type, so the path rebuilt by the type handler already uses
		// the copied name.
		Type = refProperty.Type;

		// Value is cleared first so that a source without a value leaves this property empty and
		// does not keep its old value.
		Value = null;
		if (refProperty.Value != null)
		{
			// The value is cloned rather than shared, so the two properties never hold the same
			// value instance.
			Value = refProperty.Value.Clone(refServicesLocator) as PropertyValueModel;
		}
	}
}

/// <summary>
/// Internal use only - Dispatched upon call to FinalizeMashupBuilderProcessing on this model instance.
/// Upon a call to FinalizeMashupBuilderProcessing, the instance performs all sub models' required actions
/// (that is, call FinalizeMashupBuilderProcessing on all known children), followed by a call to this method
/// that allows the concrete model classes to apply their specific behaviors.
/// </summary>
/// <param name="refContext">Target context.</param>
internal override void FinalizeMashupBuilderProcessing(MashupBuilderProcessingContext refContext)
{
	base.FinalizeMashupBuilderProcessing(refContext);

	// The context may return a different value, or the same one; assigning the same instance is
	// ignored by ValidateValueChange.
	Value = refContext.ProcessPropertyValue(Value);
}

/// <summary>
/// Internal use only - Dispatched upon call to FinalizeMashupInjectorProcessing on this model instance.
/// Upon a call to FinalizeMashupInjectorProcessing, the instance performs all sub models' required actions
/// (that is, call FinalizeMashupInjectorProcessing on all known children), followed by a call to this method
/// that allows the concrete model classes to apply their specific behaviors.
/// </summary>
/// <param name="refContext">Target context.</param>
internal override void FinalizeMashupInjectorProcessing(MashupInjectorProcessingContext refContext)
{
	base.FinalizeMashupInjectorProcessing(refContext);

	Value = refContext.ProcessPropertyValue(Value);
}

/// <summary>
/// Called during the process of unreferencing a specific model.
/// Does the automatic, base class refcounting and sets children to null if appropriate.
/// </summary>
/// <param name="refModel">Specified model to discard.</param>
protected override void UnreferenceModel(AbstractModel refModel)
{
	// A reference comparison; clearing Value runs HandleValueChanged, which detaches the value
	// before the base class unreferences it.
	if (refModel == Value)
	{
		Value = null;
	}
	
	// The base class does the reference counting after the child has been detached.
	base.UnreferenceModel(refModel);
}

/// <summary>
/// Called while updating the local reference context.
/// Only PropertyValueModels and its derivatives can trigger a reference update. All other children objects will
/// not change the local reference context.
/// </summary>
protected override void UpdateLocalReferenceContext()
{
	// Any case that does not explicitly build a context ends with LocalReferenceContext set to
	// null.
	bool bHasChanged = false;
    if (ModelsTreeRoot is PresentationModel)
    {
        if (Value != null)
        {
            // Binding values count only when IsBinding is true; any other value type never gets a
            // local context.
            if(Value is VisualPropertyValueModel ||
                Value is ExternalAssetPropertyValueModel ||
                Value is ConvertedPropertyValueModel ||
                Value is ResourcePropertyValueModel ||
                Value is CMSResourcePropertyValueModel || 
                (Value is BindingPropertyValueModel && (Value as BindingPropertyValueModel).IsBinding))
            {
                if (Parent is CompositeModel)
                {
                    // An existing context of the right type is updated in place, and a new one is
                    // created only when it is missing or of another type.
                    if (LocalReferenceContext == null || !(LocalReferenceContext is CompositePropertyReferenceContext))
                    {
                        // For example, with Type Domain and Name "Color", the path is
                        // "DomainComponent/Color".
                        LocalReferenceContext = new CompositePropertyReferenceContext(Parent as CompositeModel, GetPropertyPath());
                    }
                    else
                    {
                        (LocalReferenceContext as CompositePropertyReferenceContext).Composite = Parent as CompositeModel;
                        (LocalReferenceContext as CompositePropertyReferenceContext).PropertyPath = GetPropertyPath();
                    }

                    bHasChanged = true;
                }
                else if (Parent is AssetTemplateSetPropertyActionModel)
                {
                    // The template is the action's own parent; if that parent is not an
                    // AssetTemplateModel, this is null and the context is built with a null
                    // template.
                    Templates.Asset.AssetTemplateModel refAssetTemplate = (Parent as AssetTemplateSetPropertyActionModel).Parent as Templates.Asset.AssetTemplateModel;

                    if (LocalReferenceContext == null || !(LocalReferenceContext is TemplatePropertyReferenceContext))
                    {
                        LocalReferenceContext = new TemplatePropertyReferenceContext(refAssetTemplate, GetPropertyPath());
                    }
                    else
                    {
                        (LocalReferenceContext as TemplatePropertyReferenceContext).Template = refAssetTemplate;
                        (LocalReferenceContext as TemplatePropertyReferenceContext).PropertyPath = GetPropertyPath();
                    }

                    bHasChanged = true;
                }
            }
        }
    }

	if (bHasChanged == false)
	{
		LocalReferenceContext = null;
	}
}

/// <summary>
/// Used to determine the path to the current Property.
/// </summary>
/// <returns>Path to property.</returns>
public string GetPropertyPath()
{
    if (Type == PartEnumType.Domain)
    {
        // A null Name gives "DomainComponent/", because concatenating null adds nothing.
        return "DomainComponent/" + Name;
    }

    if (Type == PartEnumType.Container)
    {
        return "ContainerInterface/" + Name;
    }

    if (Type == PartEnumType.Visual)
    {
        return "View/" + Name;
    }

    // Any other type has no path, and the reference contexts built above then receive null.
    return null;
}

/// <summary>
/// Dispose internal classes.
/// </summary>
public override void Dispose()
{
	// The handler is removed with a new delegate built from the same target and method, which is
	// equal to the one added in the constructor.
	RemoveTreeEventHandler(PropertyValueModel.DataChangedTreeEvent, new IFWTreeEventHandler<IFWTreeEventArgs<object>>(OnAnyDataChanged));

	base.Dispose();
}
}
}
