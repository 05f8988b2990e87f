/*
 * Turns a reflected method description into an action library entry that invokes that method on a
 * target. The constructor takes the names and categories from the method, or from its "Composer"
 * metadata when present. When asked, it also appends one argument definition per parameter after
 * the delay argument that the base constructor adds, choosing each argument kind through a fixed
 * chain of checks. CreateAction builds an InvokeServiceModel keyed by the raw method name and part
 * type. IsMatchingAction recognises such models by those same two values, and CreateDesignAction
 * wraps a model in a DesignMethodActionVM. Editors are not created here; the generic
 * DesignMethodActionDefinitionVM{T} overrides CreateActionEditor to instantiate T.
 */
using System;
using System.Linq;

using SellaNex.Composer.Extensibility.Interfaces;
using SellaNex.Presentation.Model.Actions;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Contracts;
using SellaNex.Presentation.Model.Model.Properties;
using SellaNex.Presentation.Model.Model.Targets;
using SellaNex.Presentation.Model.Properties;
using SellaNex.Presentation.Model.Remoting;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.SystemCore.Reflection;
using SellaNex.Composer.Common.Interfaces.Providers;
using SellaNex.Composer.Extensibility.Services;
using SellaNex.SystemCore;
using SellaNex.Common;
using System.Windows;
using SellaNex.Helpers;
using SellaNex.Cryptography;


namespace SellaNex.Composer.Common
{
    /// <summary>
    /// A custom <see cref="SellaNex.MVVM.ViewModel.IIFWViewModel"/> which represents a method-type design action library entry.
    /// </summary>
    public class DesignMethodActionDefinitionVM : DesignActionDefinitionVM
    {
        #region Properties
        
        /// <summary>
        /// Get the <see cref="SellaNex.SystemCore.Reflection.IFWMethodInfo"/> referencing the method accessible for design actions.
        /// </summary>
        public IFWMethodInfo MethodInfo { get;  protected set; }

        /// <summary>
        /// Get the <see cref="SellaNex.Presentation.Model.Common.PartEnumType"/> which represents the type of <see cref="IFWMethodInfo.TargetType"/>.
        /// </summary>
        public PartEnumType MethodType { get; protected set; }

        #endregion // Properties

        #region Constructors

        /// <summary>
        /// Initialize a new instance of <see cref="DesignMethodActionDefinitionVM"/>.
        /// </summary>
        /// <param name="refServicesLocator"><see cref="IServicesLocator"/> reference.</param>
        /// <param name="refMethodInfos"><see cref="IFWMethodInfo"/> instance associated with <see cref="DesignMethodActionDefinitionVM"/>.</param>
        /// <param name="ePartEnumType"><see cref="PartEnumType"/> which represents the type of <see cref="IFWMethodInfo.TargetType"/>.</param>
        /// <param name="bGenerateArguments">Indicate whether arguments must be automatically generated from the specified <see cref="IFWMethodInfo"/>.</param>
        public DesignMethodActionDefinitionVM(IIFWServicesLocator refServicesLocator, IFWMethodInfo refMethodInfos, PartEnumType ePartEnumType, bool bGenerateArguments = true) : 
            base (refServicesLocator)
        {
            // This is null when the method has no "Composer" metadata or the metadata is not an
            // IFWComposerInfo; in that case the raw values set below are kept.
            IFWComposerInfo refMethodComposerInfos = refMethodInfos.GetMetadata("Composer") as IFWComposerInfo;

            Name = refMethodInfos.Name;
            Description = refMethodInfos.Description;
            // A null Category makes HandleCategoryChanged skip the icon lookup, so Icon is left as
            // the base constructor set it unless metadata supplies a category.
            Category = null;
            SubCategory = null;
            // MethodInfo must be assigned before the argument loop, which reads
            // MethodInfo.Parameters.
            MethodInfo = refMethodInfos;
            MethodType = ePartEnumType;

            // Metadata overrides all four values; a non-null metadata Category triggers the icon
            // lookup through the Category setter.
            if (refMethodComposerInfos != null)
            {
                Name = refMethodComposerInfos.DisplayedName;
                Description = refMethodComposerInfos.Description;
                Category = refMethodComposerInfos.Category;
                SubCategory = refMethodComposerInfos.SubCategory;
            }

            // Arguments already holds the base constructor's delay argument, so the generated
            // arguments follow it in parameter order.
            if (bGenerateArguments)
            {
                foreach (IFWParameterInfo refParameterInfos in MethodInfo.Parameters)
                {
                    IFWComposerInfo refParameterComposerInfos = refParameterInfos.GetMetadata("Composer") as IFWComposerInfo;

                    // The first matching check wins: a range constraint comes before the Editable
                    // role, and both come before the type tests. For example, an IFWLatitude
                    // parameter with a range constraint becomes a range numeric argument, not a
                    // latitude argument.
                    if (refParameterComposerInfos != null && refParameterComposerInfos.Constraint is IFWComposerRangeConstraintInfo)
                        Arguments.Add(new DesignMethodActionRangeNumericArgumentDefinitionVM(m_refServicesLocator, refParameterInfos));
                    else if (refParameterComposerInfos != null && refParameterComposerInfos.Role == IFWComposerResourceRole.Editable)
                        Arguments.Add(new DesignMethodActionExportInterfaceArgumentDefinitionVM(m_refServicesLocator, refParameterInfos));
                    else if (refParameterInfos.Type == IFWExplicitTypeDescriptor.GetTypeDescriptor(typeof(IFWLatitude)))
                        Arguments.Add(new DesignMethodActionLatitudeArgumentDefinitionVM(m_refServicesLocator, refParameterInfos));
                    else if (refParameterInfos.Type == IFWExplicitTypeDescriptor.GetTypeDescriptor(typeof(IFWLongitude)))
                        Arguments.Add(new DesignMethodActionLongitudeArgumentDefinitionVM(m_refServicesLocator, refParameterInfos));
					else if (refParameterInfos.Type == IFWExplicitTypeDescriptor.GetTypeDescriptor(typeof(IFWTypeface)))
                        Arguments.Add(new DesignMethodActionFontArgumentDefinitionVM(m_refServicesLocator, refParameterInfos));
                    else if(refParameterInfos.Type == IFWExplicitTypeDescriptor.GetTypeDescriptor(typeof(IFWEncryptedString)))
                        Arguments.Add(new DesignMethodActionPasswordArgumentDefinitionVM(m_refServicesLocator, refParameterInfos));
                    else
                        Arguments.Add(new DesignMethodActionArgumentDefinitionVM(m_refServicesLocator, refParameterInfos));
                }
            }
                
        }
        #endregion // Constructors

        #region Overriden members

        /// <see cref="DesignActionDefinitionVM.AreTheSame(DesignActionDefinitionVM)"/>.
        public override bool AreTheSame(DesignActionDefinitionVM refAction)
        {
            // Two entries are the same only if the other is also a method action with an equal
            // MethodInfo (by ==) and MethodType, and the base check also holds: the same runtime
            // type and the same display Name.
            return (refAction is DesignMethodActionDefinitionVM) && (refAction as DesignMethodActionDefinitionVM).MethodInfo == MethodInfo
                && (refAction as DesignMethodActionDefinitionVM).MethodType == MethodType && base.AreTheSame(refAction);
        }

        /// <see cref="DesignActionDefinitionVM.IsMatchingAction(ActionModel)"/>.
        public override bool IsMatchingAction(ActionModel refActionModel)
        {
            // Only InvokeServiceModel instances can match; any other action model yields false.
            if (refActionModel is InvokeServiceModel)
            {
                InvokeServiceModel refSvcActionModel = refActionModel as InvokeServiceModel;

                // This compares the raw MethodInfo.Name, not the display Name, because that is the
                // value CreateAction writes into the model.
                return refSvcActionModel.Name == MethodInfo.Name && refSvcActionModel.Type == MethodType;
            }

            return false;
        }

        /// <see cref="DesignActionDefinitionVM.CreateAction(object)"/>.
        public override ActionModel CreateAction(object objActionTarget)
        {
            InvokeServiceModel refActionModel = new InvokeServiceModel();

            refActionModel.Name = MethodInfo.Name;
            refActionModel.Type = MethodType;
            // Target stays null when objActionTarget is neither a CompositeModel nor a
            // RemoteCompositeModel, including when it is null.
            refActionModel.Target = null;
            
            if (objActionTarget is CompositeModel)
            {
                // A local target is addressed through a property value model built from the
                // composite's full path.
                PropertyValueModel refTarget = PropertyValueModelFactory.CreateProperty((objActionTarget as CompositeModel).GetFullPath(), m_refServicesLocator, true);
                refActionModel.Target = new LocalTargetReferenceModel() { Target = refTarget };
            }
            else if (objActionTarget is RemoteCompositeModel)
            {
                // A remote target is referenced directly by its RemoteCompositeModel, with no path
                // lookup.
                refActionModel.Target = new RemoteTargetReferenceModel() { Target = objActionTarget as RemoteCompositeModel };
            }
            
            return refActionModel;
        }

        /// <see cref="DesignActionDefinitionVM.CreateActionEditor(bool)"/>.
        public override IActionEditor CreateActionEditor(bool bIsRemote = false)
        {
            // This class supplies no editor; callers must handle null, or use
            // DesignMethodActionDefinitionVM{T}, which creates one.
            return null;
        }

        /// <see cref="DesignActionDefinitionVM.CreateDesignAction(object, ActionModel)"/>.
        public override DesignActionVM CreateDesignAction(object refActionTarget, ActionModel refModel)
        {
            // The definition passes itself so that the design action is tied to this library
            // entry.
            return new DesignMethodActionVM(m_refServicesLocator, refActionTarget, refModel, this);
        }

        /// <see cref="DisposableObject.Dispose()"/>.
        public override void Dispose()
        {
            Arguments.Clear();
            base.Dispose();
        }

        #endregion // Overriden members
    }
}
