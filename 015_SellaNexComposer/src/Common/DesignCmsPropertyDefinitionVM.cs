/*
 * Turns a CMS resource into a bindable property definition for the designer. Assigning
 * ResourceModel, which the constructor does once, clears the name, binding name, description and
 * value type left by the previous resource. It then refills them from the new resource, mapping
 * the resource's value-type text to a CLR type. Only after that does it raise the generic
 * property-changed notification and the typed ResourceModelChanged event with the old and new
 * resources. These definitions never produce design properties, and CreateDesignProperty throws.
 */
using SellaNex.Presentation.Model.CMS;
using SellaNex.Presentation.Model.Resources;
using SellaNex.ServicesLocator.Interfaces;
using System;
using System.Linq;

namespace SellaNex.Composer.Common
{
    public class DesignCmsPropertyDefinitionVM : DesignPropertyDefinitionVM
    {
        #region Var...private

        /// <summary>
        /// Backing field for ResourceModel. Writing it through the setter is what runs
        /// HandleResourceModelChanged and the notifications.
        /// </summary>
        protected CMSResourceModel m_refResourceModel;

        #endregion

        #region Var...public

        public CMSResourceModel ResourceModel
        {
            get { return m_refResourceModel; }
            protected set
            {
                var refOldValue = m_refResourceModel;
                // This is a reference comparison, so assigning the same instance again is a no-op
                // and raises no events.
                if (m_refResourceModel != value)
                {
                    m_refResourceModel = value;

                    // The handler runs before both notifications, so listeners already see the
                    // updated Name and ValueType.
                    HandleResourceModelChanged(refOldValue, m_refResourceModel);

                    NotifyPropertyChanged("ResourceModel");
                    RaiseResourceModelChanged(refOldValue, m_refResourceModel);
                }
            }
        }
        public event MVVM.ViewModel.IFWPropertyChangedEventHandler<CMSResourceModel> ResourceModelChanged;
        protected void RaiseResourceModelChanged(CMSResourceModel refOldValue,
            CMSResourceModel refNewValue)
        {
            if (ResourceModelChanged != null)
            {
                ResourceModelChanged(this, new MVVM.ViewModel.IFWPropertyChangedEventArgs<CMSResourceModel>(refOldValue, refNewValue));
            }
        }
        #endregion

        #region Override Definition_VM ...

        public override bool IsBindable
        {
            get
            {
                // Every CMS-backed definition reports itself as bindable, whatever the resource
                // holds.
                return true;
            }
        }
        public override string BindingName
        {
            get { return m_strBindingName; }
        }
        /// <summary>
        /// Starts empty, becomes null when a previous resource is cleared, and then takes the new
        /// resource's Name.
        /// </summary>
        protected string m_strBindingName = "";
        #endregion

        #region Construction/Destruction

        public DesignCmsPropertyDefinitionVM(IIFWServicesLocator refServicesLocator,
            CMSResourceModel refCmsResource)
            : base(refServicesLocator)
        {
            // The field starts null, so passing a null resource here triggers nothing and the
            // inherited defaults stay untouched.
            ResourceModel = refCmsResource;
        }
        #endregion

        #region Var...Config

        protected virtual void HandleResourceModelChanged(CMSResourceModel refOldValue,
            CMSResourceModel refNewValue)
        {
            // Clearing first means that switching to a null resource leaves the definition blank
            // rather than showing the previous resource's data.
            if (refOldValue != null)
            {
                Name = null;
                m_strBindingName = null;
                Description = null;
                ValueType = null;
            }

            if (refNewValue != null)
            {
                Name = refNewValue.Name;
                m_strBindingName = refNewValue.Name;
                Description = "";

                // The match ignores case, so "Int" maps to typeof(int). A null or unlisted type
                // name such as "date" falls through to typeof(object).
                switch (refNewValue.ValueType != null ? refNewValue.ValueType.ToLower() : null)
                {
                    case "string":
                        ValueType = new DesignExplicitTypeVM(typeof(string));
                        break;
                    case "int":
                        ValueType = new DesignExplicitTypeVM(typeof(int));
                        break;
                    case "long":
                        ValueType = new DesignExplicitTypeVM(typeof(long));
                        break;
                    case "float":
                        ValueType = new DesignExplicitTypeVM(typeof(float));
                        break;
                    case "double":
                        ValueType = new DesignExplicitTypeVM(typeof(double));
                        break;
                    case "bool":
                        ValueType = new DesignExplicitTypeVM(typeof(bool));
                        break;
                    default:
                        ValueType = new DesignExplicitTypeVM(typeof(object));
                        break;
                }

            }
        }
        #endregion

        #region Override PropertyDefinitionVM ...

        public override DesignPropertyVM CreateDesignProperty(Interfaces.Providers.IPropertiesProvider refProvider)
        {
            // The message says a CMS definition cannot create a design property from itself, so
            // this always throws.
            throw new Exception("For CMS, cannot create a design property from property definition.");
        }
        #endregion
    }
}
