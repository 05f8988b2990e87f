/*
 * Holds a gesture's descriptive data as observable properties: description, displayed names,
 * category, browsability and whether it has specifications. Every setter follows one pattern. It
 * compares with the stored value and does nothing if they are equal. Otherwise it stores the
 * value, calls NotifyPropertyChanged with the property name, then raises the property's own typed
 * event carrying the old and new values. The full constructor assigns each value through these
 * setters, so NotifyPropertyChanged is already called during construction. The parameterless
 * constructor keeps the field defaults.
 */
using System;
using SellaNex.MVVM.ViewModel;
using SellaNex.SystemCore.Reflection;

namespace SellaNex.Assets.Infos
{
    public class IFWGestureInfos : IFWItemInfo
    {
        /// <summary>
        /// Defaults to true, so constructing with bHasSpecifications false goes through the change
        /// path while true does not.
        /// </summary>
        protected bool m_bHasSpecifications = true;
        public event IFWPropertyChangedEventHandler<bool> HasSpecificationsChanged;
        public bool HasSpecifications
        {
            get { return m_bHasSpecifications; }
            set
            {
                bool oldValue = m_bHasSpecifications;
                if (m_bHasSpecifications != value)
                {
                    m_bHasSpecifications = value;
                    // Runs before both notifications, so a subclass override sees the new value
                    // already stored and acts before any listener is told.
                    HandleHasSpecificationsChanged(oldValue, m_bHasSpecifications);
                    NotifyPropertyChanged("HasSpecifications");
                    RaiseHasSpecificationsChanged(oldValue, m_bHasSpecifications);
                }
            }
        }

        /// <summary>
        /// Invokes subscribers only when there are any, passing this object as sender and the old
        /// and new values in IFWPropertyChangedEventArgs.
        /// </summary>
        protected void RaiseHasSpecificationsChanged(bool refOldValue, bool refNewValue)
        {
            if (this.HasSpecificationsChanged != null)
            {
                this.HasSpecificationsChanged(this, new IFWPropertyChangedEventArgs<bool> (refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Empty hook for subclasses; HasSpecifications is the only property with one. Because the
        /// constructor sets HasSpecifications, an override can run before the subclass's own
        /// constructor body has executed.
        /// </summary>
        protected virtual void HandleHasSpecificationsChanged(bool refOldValue, bool refNewValue)
        {
        }

        protected string m_refDescription = "";
        public event IFWPropertyChangedEventHandler<string> DescriptionChanged;
        public string Description
        {
            get { return m_refDescription; }
            set
            {
                string oldValue = m_refDescription;
                if (m_refDescription != value)
                {
                    m_refDescription = value;
                    NotifyPropertyChanged("Description");
                    RaiseDescriptionChanged(oldValue, m_refDescription);
                }
            }
        }

        protected void RaiseDescriptionChanged(string refOldValue, string refNewValue)
        {
            if (this.DescriptionChanged != null)
            {
                this.DescriptionChanged(this, new IFWPropertyChangedEventArgs<string> (refOldValue, refNewValue));
            }
        }

        protected string m_refDisplayedName = "";
        public event IFWPropertyChangedEventHandler<string> DisplayedNameChanged;
        public string DisplayedName
        {
            get 
            {
                // Falls back to m_strName when no displayed name is set. With name "Tap" and
                // displayed name "", the getter returns "Tap".
                if (String.IsNullOrEmpty(m_refDisplayedName))
                {
                    return m_strName;
                }
                return m_refDisplayedName; 
            }
            set
            {
                string oldValue = m_refDisplayedName;
                // Compares against the raw field, not the getter, so assigning the current
                // fallback name still counts as a change. For example, with the field "" and name
                // "Tap", setting "Tap" stores it and fires both notifications, even though the
                // getter's result does not change.
                if (m_refDisplayedName != value)
                {
                    m_refDisplayedName = value;
                    NotifyPropertyChanged("DisplayedName");
                    RaiseDisplayedNameChanged(oldValue, m_refDisplayedName);
                }
            }
        }

        protected void RaiseDisplayedNameChanged(string refOldValue, string refNewValue)
        {
            if (this.DisplayedNameChanged != null)
            {
                this.DisplayedNameChanged(this, new IFWPropertyChangedEventArgs<string> (refOldValue, refNewValue));
            }
        }

        protected string m_refSpecificationDisplayedName = "";
        public event IFWPropertyChangedEventHandler<string> SpecificationDisplayedNameChanged;
        public string SpecificationDisplayedName
        {
            get { return m_refSpecificationDisplayedName; }
            set
            {
                string oldValue = m_refSpecificationDisplayedName;
                if (m_refSpecificationDisplayedName != value)
                {
                    m_refSpecificationDisplayedName = value;
                    NotifyPropertyChanged("SpecificationDisplayedName");
                    RaiseSpecificationDisplayedNameChanged(oldValue, m_refSpecificationDisplayedName);
                }
            }
        }

        protected void RaiseSpecificationDisplayedNameChanged(string refOldValue, string refNewValue)
        {
            if (this.SpecificationDisplayedNameChanged != null)
            {
                this.SpecificationDisplayedNameChanged(this, new IFWPropertyChangedEventArgs<string> (refOldValue, refNewValue));
            }
        }

        protected string m_refCategory = "";
        public event IFWPropertyChangedEventHandler<string> CategoryChanged;
        public string Category
        {
            get 
            {
                return m_refCategory; 
            }
            set
            {
                string oldValue = m_refCategory;
                if (m_refCategory != value)
                {
                    m_refCategory = value;
                    NotifyPropertyChanged("Category");
                    RaiseCategoryChanged(oldValue, m_refCategory);
                }
            }
        }

        protected void RaiseCategoryChanged(string refOldValue, string refNewValue)
        {
            if (this.CategoryChanged != null)
            {
                this.CategoryChanged(this, new IFWPropertyChangedEventArgs<string> (refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Defaults to true like m_bHasSpecifications, so a new gesture is browsable unless told
        /// otherwise.
        /// </summary>
        protected bool m_refIsBrowsable = true;
        public event IFWPropertyChangedEventHandler<bool> IsBrowsableChanged;
        public bool IsBrowsable
        {
            get
            {
                return m_refIsBrowsable;
            }
            set
            {
                bool oldValue = m_refIsBrowsable;
                if (m_refIsBrowsable != value)
                {
                    m_refIsBrowsable = value;
                    NotifyPropertyChanged("IsBrowsable");
                    RaiseIsBrowsableChanged(oldValue, m_refIsBrowsable);
                }
            }
        }

        protected void RaiseIsBrowsableChanged(bool refOldValue, bool refNewValue)
        {
            if (this.IsBrowsableChanged != null)
            {
                this.IsBrowsableChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// base(strName) receives the name, and Name is then assigned again. No handler can be
        /// attached to the typed events before the constructor runs, so during these assignments
        /// only NotifyPropertyChanged and the HasSpecifications hook do anything. Values equal to a
        /// field default (true or an empty string) trigger nothing at all.
        /// </summary>
        public IFWGestureInfos(string strName, string strDescription, string strDisplayedName, string strCategory, bool bIsBrowsable, bool bHasSpecifications, string strSpecificationDisplayedName = "")
            : base(strName)
        {
            Name = strName;
            Description = strDescription;
            HasSpecifications = bHasSpecifications;
            // Stored as given; an empty strDisplayedName leaves the getter falling back to the
            // name.
            DisplayedName = strDisplayedName;
            Category = strCategory;
            IsBrowsable = bIsBrowsable;
            SpecificationDisplayedName = strSpecificationDisplayedName;
        }

        /// <summary>
        /// Leaves every field at its default: empty strings, HasSpecifications and IsBrowsable
        /// true, and no name assigned here.
        /// </summary>
        public IFWGestureInfos()
        {

        }
    }
}
