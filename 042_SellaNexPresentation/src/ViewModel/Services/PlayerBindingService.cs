/*
 * Extends the base binding service so that array cells in a binding path can have keys that are
 * expressions themselves. CreateBinding first removes an existing binding registered for the same
 * property value model with the same source and target. It then parses each array cell's string
 * key and either stores a constant or binds the key live to a domain-component, visual or relative
 * visual path. EvaluateBinding resolves those keys once into plain values, reads the result and
 * disposes its temporary binding. Between EnterResetSpaceMode and ExitResetSpaceMode, removed
 * bindings whose owner has not been disposed are recorded. On exit, each owner still alive gets a
 * DataChangedTreeEvent raised by its property model.
 */
namespace SellaNex.Presentation.ViewModel.Services
{
using System;
using System.Windows.Markup;
using SellaNex.Presentation.Common;
using System.Collections.Generic;
using System.Linq;
using SellaNex.Interfaces;
using SellaNex.Helpers;
using SellaNex.Events;
using SellaNex.Common;
using SellaNex.Assets.Bindings;
using SellaNex.Assets.Bindings.BindingCells;
using SellaNex.Presentation.Model.Services.Bindings;
using SellaNex.Presentation.Services;
using SellaNex.Presentation.Model.Services;
using SellaNex.Assets.Bindings.Services;
using SellaNex.Presentation.Model;
using SellaNex.Assets.Composites;
using SellaNex.Presentation.Visuals.Common;
using SellaNex.Presentation.Model.Contracts;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.Presentation.Model.Properties;
using SellaNex.ServicesLocator.Interfaces;
public class PlayerBindingService : IFWBindingService, IPlayerBindingService
{
    #region Fields
    protected IIFWServicesLocator m_refServicesLocator;
    protected bool m_bIsInResetSpaceMode;
    /// <summary>
    /// Created by EnterResetSpaceMode, so ExitResetSpaceMode relies on EnterResetSpaceMode having
    /// been called at least once.
    /// </summary>
    protected List<Tuple<IIFWDisposable, PropertyValueModel>> m_lstClearedBindings;
    #endregion
    #region Constructors
    public PlayerBindingService(IIFWServicesLocator refServicesLocator)
    {
        m_refServicesLocator = refServicesLocator;
    }

    #endregion

    public override IIFWBinding CreateBinding(IFWBindingInfos refBindingInfos)
    {
        PlayerBindingInfos bindingInfos = refBindingInfos as PlayerBindingInfos;

        if (bindingInfos != null && bindingInfos.PropertyValueModel != null)
        {
            PlayerBindingInfos playerBindingInfos = GetBindingInfosByPropertyValueModel(bindingInfos.PropertyValueModel);
            // Source and target are compared by reference. A match replaces the old binding
            // instead of stacking a second one, while the same model with different objects leaves
            // the old binding in place.
            if (playerBindingInfos != null && playerBindingInfos.SourceObject == refBindingInfos.SourceObject && playerBindingInfos.TargetObject == refBindingInfos.TargetObject)
            {
                RemoveBinding(playerBindingInfos);
            }
        }

        // Returns null when the base service does not produce an IFWBinding, and in that case no
        // key processing happens.
        IFWBinding binding = base.CreateBinding(refBindingInfos) as IFWBinding;
        if (binding == null)
            return null;


        // Walks the chain of cells from the root through FollowingBindingCell until it reaches
        // null.
        for (IFWAbstractBindingCell bindingCell = binding.RootBindingCell; bindingCell != null; bindingCell = bindingCell.FollowingBindingCell)
        {
            if (bindingCell is IFWArrayPropertyBindingCell)
            {
                var arrayPropertyCell = bindingCell as IFWArrayPropertyBindingCell;
                if (arrayPropertyCell.Key is string)
                {
                    var propertyModelToBind = PropertyValueModelFactory.CreateProperty(arrayPropertyCell.Key as string, m_refServicesLocator, true);
                    if (propertyModelToBind is ValuePropertyValueModel)
                    {
                        // A constant expression is resolved once; for instance, a model whose
                        // ExplicitValue is 3 leaves the cell with key 3.
                        arrayPropertyCell.Key = (propertyModelToBind as ValuePropertyValueModel).ExplicitValue;
                    }
                    else if (propertyModelToBind is IExternalCompositePropertyValueModel)
                    {
                        // These branches bind the cell's "Key" property itself, so the index
                        // follows its source over time. Paths are resolved relative to
                        // RelativeSourceObject when that object is a composite.
                        m_refServicesLocator.Resolve<IPlayerDomainComponentsLibrary>().BindValueToFullDomainComponentPropertyPath(propertyModelToBind as IExternalCompositePropertyValueModel, arrayPropertyCell, "Key", refBindingInfos.RelativeSourceObject as IIFWComposite);
                    }
                    else if (propertyModelToBind is VisualPropertyValueModel)
                    {
                        PresentationHelper.BindValueToFullVisualPropertyPath(propertyModelToBind as VisualPropertyValueModel, arrayPropertyCell, "Key", refBindingInfos.RelativeSourceObject as IIFWComposite);
                    }
                    else if (propertyModelToBind is BindingPropertyValueModel)
                    {
                        PresentationHelper.BindValueToRelativeVisualPropertyPath(propertyModelToBind as BindingPropertyValueModel, arrayPropertyCell, "Key", refBindingInfos.RelativeSourceObject as IIFWComposite);
                    }
                    else
                    {
                        throw new Exception("Invalid nested binding expression !");
                    }
                }
                else
                {
                    // Only string keys are accepted, and any other parsed model type also throws.
                    throw new Exception("The original key cannot be anything else a string !");
                }
            }
        }
       
        return binding;
    }

    /// <summary>
    /// Builds a standalone IFWBinding instead of going through CreateBinding, and disposes it after
    /// reading its value. Keys are replaced by values read at this moment, not by live bindings.
    /// Null infos produce null.
    /// </summary>
    public override object EvaluateBinding(IFWBindingInfos refBindingInfos)
    {
        object result = null;
        if (refBindingInfos != null)
        {
            IFWBinding binding = new IFWBinding(refBindingInfos);

            for (IFWAbstractBindingCell bindingCell = binding.RootBindingCell; bindingCell != null; bindingCell = bindingCell.FollowingBindingCell)
            {
                if (bindingCell is IFWArrayPropertyBindingCell)
                {
                    var arrayPropertyCell = bindingCell as IFWArrayPropertyBindingCell;
                    if (arrayPropertyCell.Key is string)
                    {
                        var propertyModelToBind = PropertyValueModelFactory.CreateProperty(arrayPropertyCell.Key as string, m_refServicesLocator, true);
                        object evaluatedValue;
                        if (propertyModelToBind is ValuePropertyValueModel)
                        {
                            evaluatedValue = (propertyModelToBind as ValuePropertyValueModel).ExplicitValue;
                        }
                        else if (propertyModelToBind is IExternalCompositePropertyValueModel)
                        {
                            evaluatedValue = m_refServicesLocator.Resolve<IPlayerDomainComponentsLibrary>().GetValueFromFullDomainComponentPropertyPath(propertyModelToBind as IExternalCompositePropertyValueModel, refBindingInfos.RelativeSourceObject as IIFWComposite);
                        }
                        else if (propertyModelToBind is VisualPropertyValueModel)
                        {
                            evaluatedValue = PresentationHelper.GetValueFromFullVisualPropertyPath(propertyModelToBind as VisualPropertyValueModel, refBindingInfos.RelativeSourceObject as IIFWComposite);
                        }
                        else if (propertyModelToBind is BindingPropertyValueModel)
                        {
                            evaluatedValue = PresentationHelper.GetValueFromRelativeVisualPropertyPath(propertyModelToBind as BindingPropertyValueModel, refBindingInfos.RelativeSourceObject as IIFWComposite);
                        }
                        else
                        {
                            throw new Exception("Invalid nested binding expression !");
                        }

                        arrayPropertyCell.Key = evaluatedValue;
                    }
                    else
                    {
                        throw new Exception("The original key cannot be anything else a string !");
                    }
                }
            }
            result = binding.GetValue();
            binding.Dispose();
        }


        return result;
    }

    /// <summary>
    /// Returns the first registered PlayerBindingInfos whose model is the same instance, or null
    /// when Bindings is null or nothing matches.
    /// </summary>
    public PlayerBindingInfos GetBindingInfosByPropertyValueModel(PropertyValueModel refPropertyValueModel)
    {
        if (Bindings != null)
        {
            foreach (PlayerBindingInfos playerBindingInfos in Bindings.Select(x=>x.BindingInfos).OfType<PlayerBindingInfos>())
            {
                if (playerBindingInfos.PropertyValueModel == refPropertyValueModel)
                    return playerBindingInfos;
            }
        }

        return null;
    }

    public object GetPropertyRuntimeValue(IIFWServicesLocator refServicesLocator, PropertyValueModel refPropertyValueModel, IIFWComposite refCompositeContext)
    {
        return PresentationHelper.GetRuntimeValue(refPropertyValueModel, refCompositeContext, refServicesLocator, null);
    }

    /// <summary>
    /// Outside reset mode, this only forwards to the base handler. Inside reset mode, it first
    /// records the removed binding's owner together with its model. The owner is the target when it
    /// is disposable, otherwise the relative source, and owners already disposed are skipped.
    /// </summary>
    protected override void OnBindingRemoved(object sender, IFWGenericEventArgs<object> e)
    {
        if (m_bIsInResetSpaceMode)
        {
            var binding = e.Param as IIFWBinding;
            if (binding != null)
            {
                var playerBindingInfos = binding.BindingInfos as PlayerBindingInfos;
                if (playerBindingInfos != null && playerBindingInfos.PropertyValueModel != null)
                {
                    var disposableObject = playerBindingInfos.TargetObject as IIFWDisposable;
                    if (disposableObject == null)
                    {
                        disposableObject = playerBindingInfos.RelativeSourceObject as IIFWDisposable;
                    }

                    if (disposableObject != null && !disposableObject.HasBeenDisposed)
                    {
                        m_lstClearedBindings.Add(new Tuple<IIFWDisposable, PropertyValueModel>(disposableObject, playerBindingInfos.PropertyValueModel));
                    }
                }
            }
        }
        base.OnBindingRemoved(sender, e);
    }

    /// <summary>
    /// Starts a fresh list each time, discarding any entries from an earlier reset that were never
    /// restored.
    /// </summary>
    public void EnterResetSpaceMode()
    {
        m_bIsInResetSpaceMode = true;
        m_lstClearedBindings = new List<Tuple<IIFWDisposable, PropertyValueModel>>();
    }

    public void ExitResetSpaceMode()
    {
        m_bIsInResetSpaceMode = false;
        // Loops over a copy, so the field's list is already empty while the events are raised.
        List<Tuple<IIFWDisposable, PropertyValueModel>> bindingsToRestore = m_lstClearedBindings.ToList();
        m_lstClearedBindings.Clear();
        foreach (var tuple in bindingsToRestore)
        {
            // Owners disposed during the reset are skipped. For the others, the model raises
            // DataChangedTreeEvent with its own current Data, so listeners react as if its data
            // had changed.
            if (!tuple.Item1.HasBeenDisposed)
            {
                tuple.Item2.RaiseEvent(new IFWTreeEventArgs<object>(PropertyValueModel.DataChangedTreeEvent, tuple.Item2, tuple.Item2.Data));
            }
        }
    }
}
}
