/*
 * Supplies the object behind an action as a parameter value, chosen by the type the target
 * parameter requests. A requested contract type yields the arguments' domain component. A view
 * type yields the view, and a containable visual type yields the container interface. Each applies
 * only when the action arguments implement the matching interface. Nothing is read from the model,
 * so model changes and synchronization add no behaviour beyond the base class.
 */
using System;

using SellaNex.MVVM.ViewModel;
using SellaNex.Presentation.Triggers.ActionArgumentsInterfaces;
using SellaNex.Presentation.Model.Parameters;
using SellaNex.Assets.Composites;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.SystemCore.Reflection;
using SellaNex.Assets.Contracts;
using SellaNex.Assets.Common;
using SellaNex.Assets.Visuals;

namespace SellaNex.Presentation.Parameters
{
    public class SourceParameterVM : AbstractParameterVM
    {
        protected override void HandleModelChanged(AbstractParameterModel refOldValue, AbstractParameterModel refNewValue)
        {
            base.HandleModelChanged(refOldValue, refNewValue);
        }

        public SourceParameterVM(IIFWServicesLocator refServicesLocator, AbstractParameterModel refModel)
            : base(refServicesLocator, refModel)
        {
        }

        public override void SynchronizeVMFromModel(string strModelPropertyNameToSynchronize)
        {
            SourceParameterModel refModel = this.Model as SourceParameterModel;
        }

        #region Constructors

        public SourceParameterVM()
        {
        }

        /// <summary>
        /// Only an explicit type descriptor can be matched. Null parameter info, another descriptor
        /// kind, or arguments lacking the needed interface all fall through to the exception at the
        /// end.
        /// </summary>
        public override object GetRuntimeArgumentValue(IFWParameterInfo refParameterInfo, IIFWComposite refCompositeContext, IActionArguments refActionArguments)
        {
            if (refParameterInfo != null && refParameterInfo.Type is IFWExplicitTypeDescriptor)
            {
                Type refRequestedType = ((IFWExplicitTypeDescriptor)refParameterInfo.Type).Type;

                // Tests run in order: contract, then view, then containable visual. Example: a
                // requested type inheriting both IIFWContract and IFWAbstractViewVM, with
                // arguments implementing only IViewActionArguments, fails the first test on the
                // arguments and returns View from the second.
                if (IFWTypeHelper.IsInheritingType(refRequestedType, typeof(IIFWContract)) && refActionArguments is IDomainComponentActionArguments)
                {
                    //Source is requested as a contract, so the DomainComponent of the arguments serves as source
                    return (refActionArguments as IDomainComponentActionArguments).DomainComponent;
                }
                else if (IFWTypeHelper.IsInheritingType(refRequestedType, typeof(IFWAbstractViewVM)) && refActionArguments is IViewActionArguments)
                {
                    //Source is requested as a view, so the View of the arguments serves as source
                    return (refActionArguments as IViewActionArguments).View;
                }
                else if (IFWTypeHelper.IsInheritingType(refRequestedType, typeof(IFWContainableVisualVM)) && refActionArguments is IContainerInterfaceActionArguments)
                {
					return (refActionArguments as IContainerInterfaceActionArguments).ContainerInterface;
                }
            }


            throw new Exception("Source action parameter incompatible with the requested argument !");
        }

        #endregion Constructors
    }
}
