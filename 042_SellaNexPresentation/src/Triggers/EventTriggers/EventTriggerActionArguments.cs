using SellaNex.Assets.Attachments;
using System.Collections.Generic;
using SellaNex.Presentation.Triggers.ActionArgumentsInterfaces;
using SellaNex.Assets.DomainComponents;
using SellaNex.Assets.Containers;
using SellaNex.Assets.Common;

namespace SellaNex.Presentation.Triggers.EventTriggers
{
    /// <summary>
    /// This class contains all the arguments the actions can use when executed from an event trigger.
    /// </summary>
    public class EventTriggerActionArguments : IContainerInterfaceActionArguments, IDomainComponentActionArguments, IViewActionArguments, IAttributesMapArguments
    {
        #region DomainComponent


        /// <summary>
        /// The IIFWDomainComponentVM to which the action should be executed on.
        /// </summary>
        protected IFWDomainComponentVM m_refDomainComponent;

        /// <summary>
        /// The IIFWDomainComponentVM to which the action should be executed on.
        /// </summary>
        public IFWDomainComponentVM DomainComponent
        {
            get { return m_refDomainComponent; }
        }

        #endregion

        #region View

        /// <summary>
        /// The container's view model.
        /// </summary>
        protected IFWAbstractViewVM m_refView;

        /// <summary>
        /// The container's view model.
        /// </summary>
        public IFWAbstractViewVM View
        {
            get { return m_refView; }
        }

        #endregion

        #region ContainerInterface

        /// <summary>
        /// The container interface on which the action requesting the owner is executed.
        /// </summary>
        protected IFWContainerVM m_refContainerInterface;

        /// <summary>
        /// The container interface on which the action requesting the owner is executed.
        /// </summary>
        public IFWContainerVM ContainerInterface
        {
            get { return m_refContainerInterface; }
        }

        #endregion

        #region AttributesMapArguments

        /// <summary>
        /// Keys are attribute names and values are the matching attribute values supplied when the
        /// event fired.
        /// </summary>
        protected Dictionary<string, object> m_mapMapAttributeNamesToValues;

        public Dictionary<string, object> MapAttributeNamesToValues
        {
            get { return m_mapMapAttributeNamesToValues; }
        }

        #endregion

        #region Builder
        /// <summary>
        /// The four values are fixed at construction; no setters exist, so the arguments cannot be
        /// swapped after they are handed to actions.
        /// </summary>
        public EventTriggerActionArguments(IFWDomainComponentVM refDomainComponent, IFWAbstractViewVM refView, IFWContainerVM refContainerInterface, Dictionary<string, object> refMapAttributeNamesToValues)
        {
            m_refDomainComponent = refDomainComponent;

            m_refView = refView;

            m_refContainerInterface = refContainerInterface;

            m_mapMapAttributeNamesToValues = refMapAttributeNamesToValues;
        } 
        #endregion
    }
}
