/*
 * Abstract base for summaries that show where a bound value comes from. Subclasses supply the
 * binding source property reference and say whether a converter is involved. They call
 * UpdateSourceInfos to fill in the display name and icon of that source. The name and icon are
 * chosen by the concrete type of the property reference node, so one summary type can describe
 * composite, trigger or context property sources.
 */
using SellaNex.Composer.Common.Referencing.ReferenceNodes;
using SellaNex.MVVM.ViewModel;
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Composer.Common.Referencing.Summaries
{
    public abstract class DesignReferenceSummaryWithBindingSourceVM : DesignReferenceSummaryVM, ISummaryWithBindingSourceProperty
    {
        #region Fields

        #endregion Fields

        #region Properties

        //ISummaryWithBindingSourceProperty members
        public abstract IPropertyReferenceNode BindingSourcePropertyReference
        {
            get;
            set;
        }

        public abstract bool HasConverter
        {
            get;
        }

        /// <summary>
        /// Set only here or in derived classes, through UpdateSourceInfos; these auto-properties
        /// raise no property notification when they change.
        /// </summary>
        public string SourceName
        {
            get;
            protected set;
        }

        public string SourceIcon
        {
            get;
            protected set;
        }
        #endregion Properties

        #region Events

        #endregion Events

        public DesignReferenceSummaryWithBindingSourceVM(IIFWServicesLocator refServicesLocator, DesignReferencesChainVM refReferencesChain)
            : base(refServicesLocator, refReferencesChain)
        {
        }

        /// <summary>
        /// A null node, or a node of none of the three handled types, leaves SourceName and
        /// SourceIcon at their previous values, which are null if they were never set.
        /// </summary>
        protected void UpdateSourceInfos(IPropertyReferenceNode refPropertyReferenceNode)
        {
            if (refPropertyReferenceNode != null)
            {
                if (refPropertyReferenceNode is DesignCompositePropertyReferenceNodeVM)
                {
                    SourceName = (refPropertyReferenceNode as DesignCompositePropertyReferenceNodeVM).DesignComposite.Name;
                    SourceIcon = (refPropertyReferenceNode as DesignCompositePropertyReferenceNodeVM).DesignComposite.Definition.IconsSet.SmallIcon;
                }
                else if (refPropertyReferenceNode is DesignTriggerPropertyReferenceNodeVM)
                {
                    // Trigger sources take both name and icon from the trigger definition.
                    // Composite and context sources use the composite instance's name and the
                    // small icon from its definition's icon set.
                    SourceName = (refPropertyReferenceNode as DesignTriggerPropertyReferenceNodeVM).DesignTrigger.Definition.Name;
                    SourceIcon = (refPropertyReferenceNode as DesignTriggerPropertyReferenceNodeVM).DesignTrigger.Definition.Icon;
                }
                else if (refPropertyReferenceNode is DesignContextPropertyReferenceNodeVM)
                {
                    SourceName = (refPropertyReferenceNode as DesignContextPropertyReferenceNodeVM).DesignComposite.Name;
                    SourceIcon = (refPropertyReferenceNode as DesignContextPropertyReferenceNodeVM).DesignComposite.Definition.IconsSet.SmallIcon;
                }
                
            }
        }
    }
}
