/*
 * Base for property definitions shown in the designer. It keeps the services locator, a family tag
 * and capability flags, where CanBeBindingTarget defaults to IsBindable and CanBeConvertedValue to
 * CanBeBindingTarget. Subclasses supply CreateDesignProperty, and must supply BindingName when
 * they are bindable or compared, because the base getter throws.
 * GetPropertyDefinitionForBindingPath resolves a binding path split into segments. The first
 * segment must equal this BindingName; any further segments are walked recursively through complex
 * and collection value types, and the leaf becomes a child definition.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SellaNex.Presentation.Model.Parameters;
using SellaNex.Presentation.Model.Properties;
using SellaNex.SystemCore;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Composer.Common.Interfaces;
using SellaNex.Composer.Common.Interfaces.Providers;
using SellaNex.Presentation.Model;
using SellaNex.Presentation.Model.Contracts;
using SellaNex.Presentation.Model.Style;
using SellaNex.MVVM.ViewModel;

namespace SellaNex.Composer.Common
{
    public abstract class DesignPropertyDefinitionVM : DesignNamedValueDefinitionVM
    {
        #region Properties

        /// <summary>
        /// Starts as an empty string. Assigning an equal value raises no notification.
        /// </summary>
        protected string m_refFamily = "";
        public string Family
        {
            get
            {
                return m_refFamily;
            }
            set
            {
                if (m_refFamily != value)
                {
                    m_refFamily = value;
                    NotifyPropertyChanged("Family");
                }
            }
        }

        public IIFWServicesLocator ServicesLocator
        {
            get;
            protected set;
        }

        public virtual bool IsReadOnly
        {
            get
            {
                return false;
            }
        }

        public virtual bool IsBindable
        {
            get
            {
                return false;
            }
        }

        public override bool CanBeBindingTarget
        {
            get
            {
                return IsBindable;
            }
        }

        public virtual bool CanBeConvertedValue
        {
            get
            {
                return CanBeBindingTarget;
            }
        }

        /// <summary>
        /// Every subclass that is bindable, or is used with AreTheSame or path lookup, must
        /// override this getter.
        /// </summary>
        public virtual string BindingName
        {
            get
            {
                throw new Exception("The property isn't bindable");
            }
        }

        public virtual bool IsBrowsable
        {
            get
            {
                return true;
            }
        }
        #endregion

        #region Constructor
        protected DesignPropertyDefinitionVM(IIFWServicesLocator refServicesLocator)
        {
            ServicesLocator = refServicesLocator;
        }
        #endregion

        #region Methods

        protected override void HandleValueTypeChanged(DesignTypeVM refOldValue, DesignTypeVM refNewValue)
        {
            base.HandleValueTypeChanged(refOldValue, refNewValue);  
        }

        public abstract DesignPropertyVM CreateDesignProperty( IPropertiesProvider refProvider );

        /// <param name="bPartialPathFound">the property depends of it parent</param>
        public virtual DesignPropertyDefinitionVM GetPropertyDefinitionForBindingPath(List<string> lstProperties, out bool bPartialPathFound)
        {
            if (IsBindable)
            {
                if (lstProperties[0] == BindingName)
                {
                    bPartialPathFound = true;
                    if (lstProperties.Count == 1)
                    {
                        return this;
                    }
                    else
                    {
                        // Works on a copy so the caller's list is left intact, because the
                        // recursive helper consumes segments with RemoveAt.
                        List<string> refProperties = lstProperties.ToList<string>();
                        refProperties.RemoveAt(0);

                        // Example: BindingName "Size" and path ["Size","Width"], on a complex type
                        // with a child bound as Width, yields a child definition with path
                        // "Size/Width".
                        return GetTemporaryPropertyDefinitionForBindingPath(this.ValueType, refProperties, this.BindingName, out bPartialPathFound);
                    }
                }
                else
                {
                    bPartialPathFound = false;
                }
            }
            else
            {
                // The type test comes first, so BindingName is only read for that subclass, which
                // overrides it. For other non-bindable subclasses the throwing base getter is
                // never reached.
                if (this is DesignUseExperienceStylePropertyDefinitionVM && lstProperties[0] == BindingName && lstProperties.Count == 1)  // To be able to use convert this property, this can not be optimized
                {
                    bPartialPathFound = true;
                    return this;
                }
                else
                {
                    bPartialPathFound = false;
                }
            }
            return null;
        }

        /// <summary>
        /// Consumes the first segment of lstProperties and appends it to strBindingPath after a
        /// slash. It then returns a child definition for the last segment, or recurses on the next
        /// value type.
        /// </summary>
        protected virtual DesignPropertyDefinitionVM GetTemporaryPropertyDefinitionForBindingPath(DesignTypeVM refType, List<string> lstProperties, string strBindingPath, out bool bPartialPathFound)
        {
            string strNextProperty = lstProperties.First();
            lstProperties.RemoveAt(0);

            if (refType is DesignComplexTypeVM)
            {
                DesignComplexTypeVM refComplexType = refType as DesignComplexTypeVM;
                // Children are matched by BindingName, not by Name.
                DesignPropertyDefinitionVM refDesignProperty = refComplexType.ComplexType.Properties.Where(item => item.BindingName == strNextProperty).FirstOrDefault();

                if (refDesignProperty != null)
                {
                    bPartialPathFound = true;
                    if (lstProperties.Count() == 0)
                    {
                        // Encapsulate the design property definition to disable the modifications
                        return new DesignChildPropertyDefinitionVM(ServicesLocator, refDesignProperty.ValueType, refDesignProperty.Name, strBindingPath + "/" + strNextProperty, refDesignProperty.Description);
                    }
                    else
                    {
                        return GetTemporaryPropertyDefinitionForBindingPath(refDesignProperty.ValueType, lstProperties, strBindingPath + "/" + strNextProperty, out bPartialPathFound);
                    }
                }
                else
                {
                    // A segment unknown to the complex type ends the walk with null and
                    // bPartialPathFound false.
                    bPartialPathFound = false;
                    return null;
                }
            }
            // Not reached for complex types, since every complex branch returns above.
            if (refType is DesignCollectionTypeVM)
            {
                DesignCollectionTypeVM refCollectionType = refType as DesignCollectionTypeVM;

               
                // Any bracketed segment counts as an item index. The text between the brackets is
                // not parsed, so "[0]" and "[x]" are treated alike, and both resolve to the
                // collection's ItemsType.
                if (strNextProperty.StartsWith("[") && strNextProperty.EndsWith("]"))
                {
                    bPartialPathFound = true;

                    // An exception from building the child or from deeper recursion becomes a null
                    // result with bPartialPathFound false.
                    try
                    {
                        if (lstProperties.Count() == 0) // Encapsulate the design property definition to disable the modifications
                        {
                            return new DesignChildPropertyDefinitionVM(ServicesLocator, refCollectionType.ItemsType, "Collection item", strBindingPath + "/" + strNextProperty, "");
                        }
                        else
                        {
                            return GetTemporaryPropertyDefinitionForBindingPath(refCollectionType.ItemsType, lstProperties, strBindingPath + "/" + strNextProperty, out bPartialPathFound);
                        }
                    }
                    catch (Exception)
                    {
                        bPartialPathFound = false;
                        return null;
                    }
                }
                else
                {
                    bPartialPathFound = true;
                    // This case happen when the related value of the binding isn't set yet.
                    return null;
                }
            }
            else
            {
                // Types that are neither complex nor collections cannot be walked further. The
                // result is null, but the path still counts as partially found.
                bPartialPathFound = true;
                return null;
            }
        }

        /// <summary>
        /// Two definitions are the same when their binding names are equal, so both must override
        /// BindingName; a null argument throws.
        /// </summary>
        public bool AreTheSame(DesignPropertyDefinitionVM refProperty)
        {
            return refProperty.BindingName == this.BindingName;
        }

        /// <summary>
        /// Defaults to true; the style-related subclasses return false.
        /// </summary>
        public virtual bool AllowMultiselectionEdition(IPropertiesProvider refProvider)
        {
            return true;
        }

        public virtual PropertyEditor CreatePropertyEditor(DesignPropertyVM refProperty)
        {
            return new DefaultPropertyEditor(this.ServicesLocator, refProperty);
        }

        public override void Dispose()
        {
            base.Dispose();
        }
        #endregion
    }
}
