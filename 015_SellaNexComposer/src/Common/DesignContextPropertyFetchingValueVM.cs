/*
 * Represents a design value whose source is a property reached by a path inside the composite
 * application context. The path is held as a string and changed only through the PropertyPath
 * setter, which stores it, calls the overridable hook, raises the generic notification and then
 * PropertyPathChanged. GetBindingSource turns the path into a definition by asking the design
 * composite manager, found through the owner's service locator, for the matching external asset
 * property. Equality and disposal both hinge on the path.
 */
using SellaNex.MVVM.ViewModel;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Visuals;
using System;

namespace SellaNex.Composer.Common
{
    /// <summary>
    /// Provides edition object and behavior for a composite name-spaced value definition which source resides within composite application context.
    /// </summary>
    public class DesignContextPropertyFetchingValueVM : DesignBindingValueVM
    {
        #region Properties
        //--------------Properties--------------

        protected string m_refPropertyPath;
        public string PropertyPath
        {
            get
            {
                return m_refPropertyPath;
            }

            set
            {
                var refOldValue = m_refPropertyPath;
                // Strings compare by value here, so reassigning an equal path, including null over
                // null, raises no notifications.
                if (m_refPropertyPath != value)
                {
                    m_refPropertyPath = value;
                    HandlePropertyPathChanged(refOldValue, m_refPropertyPath);
                    NotifyPropertyChanged("PropertyPath");
                    RaisePropertyPathChanged(refOldValue, m_refPropertyPath);
                }
            }
        }
        
        #endregion //Properties
        #region Events
        //--------------Events--------------

        public event IFWPropertyChangedEventHandler<string> PropertyPathChanged;
        protected void RaisePropertyPathChanged(string refOldValue, string refNewValue)
        {
            if (PropertyPathChanged != null)
            {
                PropertyPathChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
            }
        }
        
        #endregion //Events
        #region Constructors
        //--------------Constructors--------------

        public DesignContextPropertyFetchingValueVM(string strPropertyPath)
            : base()
        {
            this.PropertyPath = strPropertyPath;
        }
        
        #endregion //Constructors
        #region Methods
        //--------------Methods--------------

        protected virtual void HandlePropertyPathChanged(string refOldValue, string refNewValue)
        { }

        public override DesignNamedValueDefinitionVM GetBindingSource(CompositeModel refOwner, string strReferenceTag, DesignBindingContext refContext = null)
        {
            // refOwner must not be null, since it is dereferenced here; the manager is resolved
            // anew on each call.
            var apServiceLocator = refOwner.ServicesLocator;
            var refDesignCompositeManager = apServiceLocator.Resolve<SellaNex.Composer.Common.Interfaces.Services.IDesignCompositeManager>();

            DesignNamedValueDefinitionVM refRetSource = null;
            // An owner that is not a VisualModel is passed on as null; the reference tag and the
            // path are forwarded unchanged.
            refRetSource = refDesignCompositeManager.GetExternalAssetProperty(strReferenceTag, refOwner as VisualModel, this.PropertyPath);

            return refRetSource;
        }

        public override bool Equals(object obj)
        {
            var ddVal = obj as DesignContextPropertyFetchingValueVM;
            if (obj != null
                && ddVal != null)
            {
                // Ordinal, case-sensitive string equality: "A.B" matches "A.B", "a.b" does not
                // match "A.B", and two null paths are equal.
                return PropertyPath == ddVal.PropertyPath;
            }
            else
            {
                return base.Equals(obj);
            }
        }

        #endregion //Methods

        public override void Dispose()
        {
            this.PropertyPath = null;
            base.Dispose();
        }
    }
}
