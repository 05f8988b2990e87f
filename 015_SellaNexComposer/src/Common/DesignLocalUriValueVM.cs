/*
 * Wraps a local URI model as a design value, treating two wrappers as the same value when their
 * models share a local relative path. Every change to the model goes through the LocalUri setter,
 * which stores it, calls the overridable hook, raises the generic notification and then
 * LocalUriChanged, in that order. Construction sets the first model and Dispose clears it through
 * that same setter.
 */
using SellaNex.MVVM.ViewModel;
using SellaNex.Presentation.Model.Uris;
using System.Windows;
using System.Windows.Controls;

namespace SellaNex.Composer.Common
{
    public class DesignLocalUriValueVM : DesignValueVM
    {
        #region Properties
        //--------------Properties--------------

        protected LocalUriValueModel m_refLocalUri;
        public LocalUriValueModel LocalUri
        {
            get
            {
                return m_refLocalUri;
            }
            // Protected: apart from the constructor, only this class or a subclass can replace the
            // model; reassigning the current one is ignored.
            protected set
            {
                var refOldValue = m_refLocalUri;
                if (m_refLocalUri != value)
                {
                    m_refLocalUri = value;
                    HandleLocalUriChanged(refOldValue, m_refLocalUri);
                    NotifyPropertyChanged("LocalUri");
                    RaiseLocalUriChanged(refOldValue, m_refLocalUri);
                }
            }
        }
        
        #endregion //Properties
        #region Events
        //--------------Events--------------

        public event IFWPropertyChangedEventHandler<LocalUriValueModel> LocalUriChanged;
        protected void RaiseLocalUriChanged(LocalUriValueModel refOldValue, LocalUriValueModel refNewValue)
        {
            if (LocalUriChanged != null)
            {
                LocalUriChanged(this, new IFWPropertyChangedEventArgs<LocalUriValueModel>(refOldValue, refNewValue));
            }
        }
        
        #endregion //Events
        #region Constructors
        //--------------Constructors--------------

        public DesignLocalUriValueVM(LocalUriValueModel refLocalUriValueModel)
            : base()
        {
            // Passing null changes nothing and fires nothing; a non-null model triggers the
            // virtual hook before any subclass constructor body has run.
            this.LocalUri = refLocalUriValueModel;
        }
        
        #endregion //Constructors
        #region Methods
        //--------------Methods--------------

        protected virtual void HandleLocalUriChanged(LocalUriValueModel refOldValue, LocalUriValueModel refNewValue)
        {
        }

        /// <summary>
        /// Define the default objects equality comparer.
        /// Use the the local relative path as comparison criterion
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            var ldVal = obj as DesignLocalUriValueVM;
            // A null or unrelated object falls through to base equality; a null LocalUri on either
            // side compares by reference.
            if (obj != null
                && ldVal != null)
            {
                if (LocalUri == null || ldVal.LocalUri == null)
                {
                    return ReferenceEquals(this, ldVal);
                }
                // Two wrappers around separate model instances compare equal when their local
                // relative paths match, even though the wrapped models are different objects.
                return LocalUri.LocalRelativePath == ldVal.LocalUri.LocalRelativePath;
            }
            else
            {
                return base.Equals(obj);
            }
        }

        public override void Dispose()
        {
            // Setting null through the setter lets the hook and LocalUriChanged see the outgoing
            // model before base disposal runs.
            this.LocalUri = null;
            base.Dispose();
        }

        #endregion //Methods
    }
}
