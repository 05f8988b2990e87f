/*
 * Holds the descriptive data of one design gesture: model name, displayed name, description,
 * category, whether it has specifications, and the label for those specifications. Each of the six
 * property setters follows the same pattern. It captures the old value and returns early when the
 * new value is equal. Otherwise it stores the value, calls NotifyPropertyChanged with the property
 * name, and then raises a typed changed event carrying the old and new values. HasSpecifications
 * also calls an overridable hook before either notification. The constructor assigns all six
 * values through these setters, so the initial values already go through change detection.
 */
using System;
using System.ComponentModel;
using System.Windows;
using SellaNex.MVVM.ViewModel;
using SellaNex.SystemCore.Reflection;
using SellaNex.Presentation.Model.Common;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Presentation.Model.Triggers;
using SellaNex.Presentation.Model.Properties;
using SellaNex.Composer.Extensibility.Interfaces;
using SellaNex.Composer.Common.ViewModel;
using SellaNex.Presentation.Model.Conditions.Comparison;

namespace SellaNex.Composer.Common
{
    /// <summary>
    /// Definition of a design Gesture
    /// </summary>
    public class DesignGestureDefinition: IFWViewModel
    {
        #region Fields
        /// <summary>
        /// Starts as an empty string, not null, so the constructor's first assignment of a
        /// non-empty name counts as a change and raises ModelNameChanged with an empty old value.
        /// </summary>
        protected string m_strModelName = "";
        /// <summary>
        /// Defaults to true, while the constructor parameter defaults to false. Constructing
        /// without bHasSpecifications therefore flips true to false and calls
        /// HandleHasSpecificationsChanged(true, false) during construction. Passing true leaves the
        /// field unchanged, and the hook is not called.
        /// </summary>
        protected bool m_bHasSpecifications = true;
        protected string m_refDescription = "";
        protected string m_refDisplayedName = "";
        protected string m_refSpecificationDisplayedName = "";
        protected string m_refCategory = "";
        #endregion
        #region Properties
        public string ModelName
        {
            get { return m_strModelName; }
            // Protected, so after construction only this class and its subclasses can change the
            // model name.
            protected set
            {
                string refOldValue = m_strModelName;
                // String != compares contents, so assigning an equal string raises nothing.
                // Assigning null where the field holds "" does count as a change.
                if (m_strModelName != value)
                {
                    m_strModelName = value;
                    NotifyPropertyChanged("ModelName");
                    RaiseModelNameChanged(refOldValue, m_strModelName);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<string> ModelNameChanged;
        /// <summary>
        /// The null check means the event is raised only when at least one handler is subscribed.
        /// </summary>
        protected void RaiseModelNameChanged(string refOldValue, string refNewValue)
        {
            if (ModelNameChanged != null)
                ModelNameChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
        }

        /// <summary>
        /// Defines whether this gesture has custom configurations
        /// </summary>
        public bool HasSpecifications
        {
            get { return m_bHasSpecifications; }
            set
            {
                bool refOldValue = m_bHasSpecifications;
                if (m_bHasSpecifications != value)
                {
                    m_bHasSpecifications = value;
                    // The hook runs before both notifications. An override therefore sees the new
                    // value already stored and finishes its work before any listener hears of the
                    // change.
                    HandleHasSpecificationsChanged(refOldValue, m_bHasSpecifications);
                    NotifyPropertyChanged("HasSpecifications");
                    RaiseHasSpecificationsChanged(refOldValue, m_bHasSpecifications);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<bool> HasSpecificationsChanged;
        protected void RaiseHasSpecificationsChanged(bool refOldValue, bool refNewValue)
        {
            if (HasSpecificationsChanged != null)
                HasSpecificationsChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
        }

        /// <summary>
        /// Empty extension point for subclasses. Because the constructor assigns HasSpecifications,
        /// an override can run before the subclass's own constructor body has executed.
        /// </summary>
        protected virtual void HandleHasSpecificationsChanged(bool refOldValue, bool refNewValue)
        {

        }

        /// <summary>
        /// Describe what this trigger does
        /// </summary>
        public string Description
        {
            get { return m_refDescription; }
            set
            {
                string refOldValue = m_refDescription;
                if (m_refDescription != value)
                {
                    m_refDescription = value;
                    NotifyPropertyChanged("Description");
                    RaiseDescriptionChanged(refOldValue, m_refDescription);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<string> DescriptionChanged;
        protected void RaiseDescriptionChanged(string refOldValue, string refNewValue)
        {
            if (DescriptionChanged != null)
                DescriptionChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
        }

        public string DisplayedName
        {
            get
            {
                // Falls back to the model name when no displayed name is set (null or empty). For
                // example, ModelName "Tap" with DisplayedName "" reads back as "Tap".
                if (String.IsNullOrEmpty(m_refDisplayedName))
                    return m_strModelName;
                return m_refDisplayedName;
            }
            set
            {
                // Compares and stores the raw field, not the fallback. DisplayedNameChanged
                // therefore reports stored values, and its old value can be empty even though the
                // getter was returning the model name.
                string refOldValue = m_refDisplayedName;
                if (m_refDisplayedName != value)
                {
                    m_refDisplayedName = value;
                    NotifyPropertyChanged("DisplayedName");
                    RaiseDisplayedNameChanged(refOldValue, m_refDisplayedName);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<string> DisplayedNameChanged;
        protected void RaiseDisplayedNameChanged(string refOldValue, string refNewValue)
        {
            if (DisplayedNameChanged != null)
                DisplayedNameChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
        }

        public string SpecificationDisplayedName
        {
            get { return m_refSpecificationDisplayedName; }
            set
            {
                string refOldValue = m_refSpecificationDisplayedName;
                if (m_refSpecificationDisplayedName != value)
                {
                    m_refSpecificationDisplayedName = value;
                    NotifyPropertyChanged("SpecificationDisplayedName");
                    RaiseSpecificationDisplayedNameChanged(refOldValue, m_refSpecificationDisplayedName);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<string> SpecificationDisplayedNameChanged;
        protected void RaiseSpecificationDisplayedNameChanged(string refOldValue, string refNewValue)
        {
            if (SpecificationDisplayedNameChanged != null)
                SpecificationDisplayedNameChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
        }


        public string Category
        {
            get { return m_refCategory; }
            set
            {
                string refOldValue = m_refCategory;
                if (m_refCategory != value)
                {
                    m_refCategory = value;
                    NotifyPropertyChanged("Category");
                    RaiseCategoryChanged(refOldValue, m_refCategory);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<string> CategoryChanged;
        protected void RaiseCategoryChanged(string refOldValue, string refNewValue)
        {
            if (CategoryChanged != null)
                CategoryChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
        }
        #endregion

        #region Constructors
        /// <summary>
        /// Assigns through the property setters rather than the fields, so every differing value
        /// triggers NotifyPropertyChanged and its typed event. A null argument is stored as null,
        /// except that DisplayedName still reads as the model name.
        /// </summary>
        public DesignGestureDefinition(string strModelName, string strDescription, string strDisplayedName, string strCategory, bool bHasSpecifications = false, string strSpecificationDisplayedName = "")
        {
            ModelName = strModelName;
            Description = strDescription;
            // Assigned before DisplayedName, Category and SpecificationDisplayedName. When the
            // hook fires here, those fields still hold their empty initial values, so
            // DisplayedName reads as the model name at that point.
            HasSpecifications = bHasSpecifications;
            DisplayedName = strDisplayedName;
            Category = strCategory;
            SpecificationDisplayedName = strSpecificationDisplayedName;
        }
        #endregion
    }

}
