namespace SellaNex.Composer.Common
{
    using SellaNex.Diagnostics;
    using SellaNex.ServicesLocator.Interfaces;
    using SellaNex.MVVM.ViewModel;
    using SellaNex.Composer.Wrapper;

    /// <summary>
    /// Base for view, collection and space styles. Priority, Name, ViewName, StyleName and
    /// IsBrowsable each go through a validate, store, handle, notify, raise sequence that
    /// subclasses can hook.
    /// </summary>
    public abstract class AbstractDesignVisualStyleDefinition : IFWViewModel
    {
        /// <summary>
        ///  Zone de stockage de la priorité
        /// </summary>
        protected int m_refPriority;

        protected IIFWServicesLocator m_refServicesLocator;
        public IIFWServicesLocator ServicesLocator
        {
            get { return m_refServicesLocator; }
            // Plain assignment with no change notification, unlike the other properties.
            set
            {
                if (m_refServicesLocator != value)
                {
                    m_refServicesLocator = value;
                }
            }
        }

        /// <summary>
        /// Priorité de cette déclaration
        /// Une signature qui possède une priorité vaut pour toutes les occurences de cette déclaration, sauf dans le cas où une signature de priorité inférieure indique une valeur différente
        /// </summary>
        public int Priority
        {
            get
            {
                return m_refPriority;
            }
            set
            {
                int refOldValue = m_refPriority;
                // Each setter only commits and notifies when its validator returns true; by
                // default the value must differ, so assigning 5 over 5 raises nothing.
                if (ValidatePriorityChange(refOldValue, value))
                {
                    m_refPriority = value;
                    NotifyPropertyChanged("Priority");
                }
            }
        }

        /// <summary>
        /// Valide la modification de la priorité.
        /// </summary>
        /// <param name="refOldValue">Valeur actuelle de la propriété.</param>
        /// <param name="refRequestedValue">Valeur future de la propriété.</param>
        /// <returns>True si la modification peut avoir lieu, false sinon.</returns>
        protected virtual bool ValidatePriorityChange(int refOldValue, int refRequestedValue)
        {
            // Default rule: only a real change is accepted, which also stops redundant
            // notifications.
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Permet de gérer les différents types de valeur (null, String)
        /// needed when we have keys
        /// </summary>
        protected string m_refName = "";
        public string Name
        {
            get
            {
                return m_refName;
            }
            set
            {
                string refOldValue = m_refName;
                if (ValidateNameChange(refOldValue, value))
                {
                    m_refName = value;
                    NotifyPropertyChanged("Name");
                }
            }
        }

        /// <summary>
        /// Valide la modification du nom.
        /// </summary>
        /// <param name="refOldValue">Valeur actuelle de la propriété.</param>
        /// <param name="refRequestedValue">Valeur future de la propriété.</param>
        /// <returns>True si la modification peut avoir lieu, false sinon.</returns>
        protected virtual bool ValidateNameChange(string refOldValue, string refRequestedValue)
        {
            // String comparison here is by value, so null to "" counts as a change, while "a" to
            // "a" does not.
            return refOldValue != refRequestedValue;
        }

        public string Icon { get; set; }
        public string Title { get; set; }
        public string IconOver { get; set; }
        public string BigIcon { get; set; }

        #region ViewName

        /// <summary>
        /// Starts as null, unlike Name which starts as "", so the first assignment of a non-null
        /// view name always passes validation.
        /// </summary>
        protected string m_refViewName = null;

        /// <summary>
        /// Permet de passer d'AppearanceName a viewName et inversement
        /// </summary>
        public string ViewName
        {
            get
            {
                return m_refViewName;
            }
            set
            {
                string refOldValue = m_refViewName;

                if (ValidateViewNameChange(refOldValue, value))
                {
                    // The field is written before HandleViewNameChanged, so overrides already read
                    // the new value through ViewName.
                    m_refViewName = value;

                    // The hook runs before listeners are notified, letting subclasses update
                    // dependent state before PropertyChanged and ViewNameChanged fire.
                    HandleViewNameChanged(refOldValue, m_refViewName);

                    NotifyPropertyChanged("ViewName");
                    // The typed event fires after PropertyChanged and carries both the old and new
                    // values.
                    RaiseViewNameChanged(refOldValue, m_refViewName);
                }
            }
        }

        /// <summary>
        /// Déclenché a chaque changement de ViewName, important pour le XML
        /// </summary>
        public event IFWPropertyChangedEventHandler<string> ViewNameChanged;

        /// <summary>
        /// Only raised from the setter after a validated change.
        /// </summary>
        protected void RaiseViewNameChanged(string refOldValue, string refNewValue)
        {
            if (ViewNameChanged != null)
            {
                ViewNameChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Valide la modification de l'ViewName.
        /// </summary>
        /// <param name="refOldValue">Valeur actuelle de la propriété.</param>
        /// <param name="refRequestedValue">Valeur future de la propriété.</param>
        /// <returns>True si la modification peut avoir lieu, false sinon.</returns>
        protected virtual bool ValidateViewNameChange(string refOldValue, string refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Permet de détecter les changements d'ViewName
        /// </summary>
        /// <param name="refOldValue">Valeur actuelle de la propriété.</param>
        /// <param name="refNewValue">Valeur future de la propriété.</param>
        protected virtual void HandleViewNameChanged(string refOldValue, string refNewValue)
        { }

        #endregion

        #region StyleName
        protected string m_refStyleName;
        /// <summary>
        /// Permet de passer de AppearanceName a StyleName et inversement
        /// </summary>
        public string StyleName
        {
            get
            {
                return m_refStyleName;
            }
            set
            {
                string refOldValue = m_refStyleName;

                if (ValidateStyleNameChange(refOldValue, value))
                {
                    m_refStyleName = value;

                    // Same order as ViewName: store, hook, PropertyChanged, then the typed event
                    // with old and new values.
                    HandleStyleNameChanged(refOldValue, m_refStyleName);

                    NotifyPropertyChanged("StyleName");
                    RaiseStyleNameChanged(refOldValue, m_refStyleName);
                }
            }
        }

        /// <summary>
        /// Déclenché a chaque changement de StyleName, important pour le XML
        /// </summary>
        public event IFWPropertyChangedEventHandler<string> StyleNameChanged;

        protected void RaiseStyleNameChanged(string refOldValue, string refNewValue)
        {
            if (StyleNameChanged != null)
            {
                StyleNameChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Valide la modification de l'StyleName.
        /// </summary>
        /// <param name="refOldValue">Valeur actuelle de la propriété.</param>
        /// <param name="refRequestedValue">Valeur future de la propriété.</param>
        /// <returns>True si la modification peut avoir lieu, false sinon.</returns>
        protected virtual bool ValidateStyleNameChange(string refOldValue, string refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Permet de détecter les changements d'StyleName
        /// </summary>
        /// <param name="refOldValue">Valeur actuelle de la propriété.</param>
        /// <param name="refNewValue">Valeur future de la propriété.</param>
        protected virtual void HandleStyleNameChanged(string refOldValue, string refNewValue)
        { }

        #endregion

        #region IsBrowsable

        /// <summary>
        /// Zone de stockage de la valeur
        /// </summary>
        protected bool m_refIsBrowsable;

        /// <summary>
        /// Détermine si cette apparence doit être proposée en tant qu'apparence par défaut
        /// </summary>
        public bool IsBrowsable
        {
            get
            {
                return m_refIsBrowsable;
            }
            set
            {
                bool refOldValue = m_refIsBrowsable;

                if (ValidateIsBrowsableChange(refOldValue, value))
                {
                    m_refIsBrowsable = value;

                    // Hook first, then both notifications, as with ViewName and StyleName.
                    HandleIsBrowsableChanged(refOldValue, m_refIsBrowsable);

                    NotifyPropertyChanged("IsBrowsable");
                    RaiseIsBrowsableChanged(refOldValue, m_refIsBrowsable);
                }
            }
        }

        /// <summary>
        /// Déclenché a chaque changement de IsBrowsable, important pour le XML
        /// </summary>
        public event IFWPropertyChangedEventHandler<bool> IsBrowsableChanged;

        protected void RaiseIsBrowsableChanged(bool refOldValue, bool refNewValue)
        {
            if (IsBrowsableChanged != null)
            {
                IsBrowsableChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Valide la modification du fait que cette apparence est browsable ou pas.
        /// </summary>
        /// <param name="refOldValue">Valeur actuelle de la propriété.</param>
        /// <param name="refRequestedValue">Valeur future de la propriété.</param>
        /// <returns>True si la modification peut avoir lieu, false sinon.</returns>
        protected virtual bool ValidateIsBrowsableChange(bool refOldValue, bool refRequestedValue)
        {
            // Since the field defaults to false, constructing with false raises no notification,
            // while true raises one.
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Permet de détecter les changements du fait que cette apparence est browsable ou pas.
        /// </summary>
        /// <param name="refOldValue">Valeur actuelle de la propriété.</param>
        /// <param name="refNewValue">Valeur future de la propriété.</param>
        protected virtual void HandleIsBrowsableChanged(bool refOldValue, bool refNewValue)
        { }

        #endregion
        /// <summary>
        /// Setting through the properties means virtual validators and hooks run during
        /// construction, before derived constructor bodies have run, so overrides must not rely on
        /// derived fields.
        /// </summary>
        public AbstractDesignVisualStyleDefinition(IIFWServicesLocator refServicesLocator, int nPriority, string strViewName, string strStyleName, bool bIsBrowsable)
        {
            // The locator is assigned first so it is available to any hook invoked by the
            // following setters.
            this.ServicesLocator = refServicesLocator;

            Priority = nPriority;
            ViewName = strViewName;
            StyleName = strStyleName;

            IsBrowsable = bIsBrowsable;
        }
    }

    /// <summary>
    /// Représente une feuille de style associé à une vue
    /// </summary>
    public class DesignVisualStyleDefinition : AbstractDesignVisualStyleDefinition
    {
        /// <summary>
        /// Métadonnées associées à l'époque à un asset (respect de l'architecture)
        /// </summary>
        /// <param name="refWrapperInfo"></param>
        public DesignVisualStyleDefinition(IIFWServicesLocator refServicesLocator, WrapperAssetVisualStyleInfo refWrapperInfo)
            : base(refServicesLocator, refWrapperInfo.Priority, refWrapperInfo.ViewName, refWrapperInfo.StyleName, refWrapperInfo.IsBrowsable)
        {
            // Repeats the assignment already made by the base constructor; the setter's equality
            // check keeps it harmless.
            this.ServicesLocator = refServicesLocator;

            this.Name = refWrapperInfo.Name;

            this.Icon = refWrapperInfo.Icon;
            this.BigIcon = refWrapperInfo.BigIcon;
            this.IconOver = refWrapperInfo.IconOver;
        }

        /// <summary>
        /// Métadonnées associées à l'époque à un asset (respect de l'architecture)
        /// </summary>
        /// <param name="refWrapperInfo"></param>
        public DesignVisualStyleDefinition(IIFWServicesLocator refServicesLocator, WrapperCollectionVisualStyleInfo refWrapperInfo)
            : base(refServicesLocator, refWrapperInfo.Priority, refWrapperInfo.ViewName, refWrapperInfo.StyleName, refWrapperInfo.IsBrowsable)
        {
            this.ServicesLocator = refServicesLocator;

            this.Name = refWrapperInfo.Name;

            this.Icon = refWrapperInfo.Icon;
            this.BigIcon = refWrapperInfo.BigIcon;
            this.IconOver = refWrapperInfo.IconOver;
        }

        public DesignVisualStyleDefinition(IIFWServicesLocator refServicesLocator, WrapperSpaceVisualStyleInfo refWrapperInfo)
            : base(refServicesLocator, refWrapperInfo.Priority, refWrapperInfo.ViewName, refWrapperInfo.StyleName, refWrapperInfo.IsBrowsable)
        {
            this.ServicesLocator = refServicesLocator;

            this.Name = refWrapperInfo.Name;

            this.Icon = refWrapperInfo.Icon;
            this.BigIcon = refWrapperInfo.BigIcon;
            this.IconOver = refWrapperInfo.IconOver;
        }
    }
}
