using System.ComponentModel;
using System.Windows;
using SellaNex.Attributes;
using SellaNex.Composer.Contracts.Services;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.MVVM.ViewModel.TreeViewModel.Attributes;
using SellaNex.SystemCore;

namespace SellaNex.Composer.ViewModel
{
    /// <summary>
    /// ViewModel pour element du menu principal de l'application
    /// </summary>
    public class MainMenuItemVM : IFWViewModel
    {
        #region Public properties


        /// <summary>
        /// Header pour l'element du menu
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [Browsable(true)]
        [IFWShowHeader(true)]
        [IFWEditable(true)]
        public virtual string Header
        {
            get { return m_refHeader; }
            set
            {
                // Setters without a Handle hook follow a fixed order: store the value, raise the
                // generic property notification, then raise the typed event carrying old and new
                // values. None of them compares the old and new values, so assigning an unchanged
                // string still notifies every listener.
                string refOldValue = m_refHeader;
                m_refHeader = value;
                NotifyPropertyChanged("Header");
                this.RaiseHeaderChanged(refOldValue, m_refHeader);
            }
        }

        /// <summary>
        /// Liste des sous-element du menu (renseigne quand l'element est un sous-menu)
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [Browsable(true)]
        [IFWShowHeader(true)]
        [IFWEditable(true)]
        [IFWRegisterChildrenCollection]
        public virtual IFWObservableCollection<MainMenuItemVM> Items
        {
            // Returns the live collection: adding or removing children through it does not go
            // through the setter and raises neither ItemsChanged nor HandleItemsChanged.
            get { return m_refItems; }
            set
            {
                IFWObservableCollection<MainMenuItemVM> refOldValue = m_refItems;
                // Items is the only property among these with a validation gate; when
                // ValidateItemsChange returns false the field keeps its old value and nothing is
                // raised, so callers cannot detect the refusal except by reading Items back.
                if (this.ValidateItemsChange(refOldValue, value))
                {
                    // The new collection is stored before the hook and the notifications, so Items
                    // already returns refNewValue inside HandleItemsChanged and in every
                    // subscriber.
                    m_refItems = value;
                    // The hook runs before NotifyPropertyChanged so an override can attach to or
                    // detach from the old and new collections before any binding or ItemsChanged
                    // subscriber reads the new value. Moving it after the notifications would let
                    // listeners see a collection the override has not yet processed.
                    this.HandleItemsChanged(refOldValue, m_refItems);
                    NotifyPropertyChanged("Items");
                    this.RaiseItemsChanged(refOldValue, m_refItems);
                }
            }
        }

        /// <summary>
        /// Chemin de l'icone
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [Browsable(true)]
        [IFWShowHeader(true)]
        [IFWEditable(true)]
        public virtual string Icon
        {
            get { return m_refIcon; }
            set
            {
                string refOldValue = m_refIcon;
                m_refIcon = value;
                NotifyPropertyChanged("Icon");
                this.RaiseIconChanged(refOldValue, m_refIcon);
            }
        }

        /// <summary>
        /// Definit si l'element peut etre coche
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [Browsable(true)]
        [IFWShowHeader(true)]
        [IFWEditable(true)]
        public virtual bool IsCheckable
        {
            get { return m_refIsCheckable; }
            set
            {
                // The checkable and checked flags are stored independently; setting IsChecked does
                // not look at IsCheckable, so the two can hold any combination.
                bool refOldValue = m_refIsCheckable;
                m_refIsCheckable = value;
                NotifyPropertyChanged("IsCheckable");
                this.RaiseIsCheckableChanged(refOldValue, m_refIsCheckable);
            }
        }

        /// <summary>
        /// Definit si l'element est coche
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [Browsable(true)]
        [IFWShowHeader(true)]
        [IFWEditable(true)]
        public virtual bool IsChecked
        {
            get { return m_refIsChecked; }
            set
            {
                bool refOldValue = m_refIsChecked;
                m_refIsChecked = value;
                NotifyPropertyChanged("IsChecked");
                this.RaiseIsCheckedChanged(refOldValue, m_refIsChecked);
            }
        }

        /// <summary>
        /// Definit si l'element est un separateur
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [Browsable(true)]
        [IFWShowHeader(true)]
        [IFWEditable(true)]
        public virtual bool IsSeparator
        {
            get { return m_refIsSeparator; }
            set
            {
                bool refOldValue = m_refIsSeparator;
                m_refIsSeparator = value;
                NotifyPropertyChanged("IsSeparator");
                this.RaiseIsSeparatorChanged(refOldValue, m_refIsSeparator);
            }
        }

        /// <summary>
        /// Definit si le sous menu est ouvert
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [Browsable(true)]
        [IFWShowHeader(true)]
        [IFWEditable(true)]
        public virtual bool IsSubmenuOpen
        {
            get { return m_refIsSubmenuOpen; }
            set
            {
                bool refOldValue = m_refIsSubmenuOpen;
                m_refIsSubmenuOpen = value;
                // The overridable hook is called before NotifyPropertyChanged and the typed event,
                // so a subclass reacting to the menu opening or closing finishes its own work
                // before bindings and IsSubmenuOpenChanged subscribers are told. Unlike Items,
                // there is no equality check: setting the same value still calls the hook and
                // raises both notifications.
                this.HandleIsSubmenuOpenChanged(refOldValue, m_refIsSubmenuOpen);
                NotifyPropertyChanged("IsSubmenuOpen");
                this.RaiseIsSubmenuOpenChanged(refOldValue, m_refIsSubmenuOpen);
            }
        }

        /// <summary>
        /// Definit si l'element est visible
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [Browsable(true)]
        [IFWShowHeader(true)]
        [IFWEditable(true)]
        public virtual bool IsVisible
        {
            get { return m_refIsVisible; }
            set
            {
                bool refOldValue = m_refIsVisible;
                m_refIsVisible = value;
                // Same ordering as IsSubmenuOpen: the subclass hook sees the change first, then
                // the generic notification, then the typed event with old and new values.
                // Reassigning the current value is not filtered out and still triggers all three.
                this.HandleIsVisibleChanged(refOldValue, m_refIsVisible);
                NotifyPropertyChanged("IsVisible");
                this.RaiseIsVisibleChanged(refOldValue, m_refIsVisible);
            }
        }

        /// <summary>
        /// Contenue d'un tooltip
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [Browsable(true)]
        [IFWShowHeader(true)]
        [IFWEditable(true)]
        public virtual string ToolTip
        {
            get { return m_refToolTip; }
            set
            {
                string refOldValue = m_refToolTip;
                m_refToolTip = value;
                NotifyPropertyChanged("ToolTip");
                this.RaiseToolTipChanged(refOldValue, m_refToolTip);
            }
        }

        /// <summary>
        /// Texte pour l'affichage des raccourci clavier
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [Browsable(true)]
        [IFWShowHeader(true)]
        [IFWEditable(true)]
        public virtual string InputGestureText
        {
            get { return m_refInputGestureText; }
            set
            {
                string refOldValue = m_refInputGestureText;
                m_refInputGestureText = value;
                // The hook runs before notifications so an override can react to the new shortcut
                // text before the view updates; it is also called when the text is set to its
                // current value.
                this.HandleInputGestureTextChanged(refOldValue, m_refInputGestureText);
                NotifyPropertyChanged("InputGestureText");
                this.RaiseInputGestureTextChanged(refOldValue, m_refInputGestureText);
            }
        }

        /// <summary>
        /// Tag
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [Browsable(true)]
        [IFWShowHeader(true)]
        [IFWEditable(true)]
        public virtual string Tag
        {
            get { return m_refTag; }
            set
            {
                string refOldValue = m_refTag;
                m_refTag = value;
                NotifyPropertyChanged("Tag");
                this.RaiseTagChanged(refOldValue, m_refTag);
            }
        }
            
        /// <summary>
        /// Definit si l'element est une saisie de texte
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [Browsable(true)]
        [IFWShowHeader(true)]
        [IFWEditable(true)]
        public virtual bool IsTextInput
        {
            get { return m_refIsTextInput; }
            set
            {
                bool refOldValue = m_refIsTextInput;
                // IsTextInput and UserTextInput are independent fields; switching text-entry mode
                // off does not clear the text the user typed.
                m_refIsTextInput = value;
                NotifyPropertyChanged("IsTextInput");
                this.RaiseIsTextInputChanged(refOldValue, m_refIsTextInput);
            }
        }

        /// <summary>
        /// Texte entre par l'utilisateur pour gérer le MainMenuItemVM de type UpperLevelMenuItemView  
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [Browsable(true)]
        [IFWShowHeader(true)]
        [IFWEditable(true)]
        public virtual string UserTextInput {
            get { return m_refUserTextInput; }
            set
            {
                string refOldValue = m_refUserTextInput;
                // Null is stored as given even though the field starts as an empty string, so
                // consumers cannot assume UserTextInput is non-null after it has been assigned.
                m_refUserTextInput = value;
                NotifyPropertyChanged("UserTextInput");
                this.RaiseUserTextInputChanged(refOldValue, m_refUserTextInput);
            }
        }
        #endregion

        #region Public events

        /// <summary>
        /// Gestionnaire d'evenements sut le changement de la propriete <see cref='Header'/>
        /// </summary>
        public event IFWPropertyChangedEventHandler<string> HeaderChanged;

        /// <summary>
        /// Gestionnaire d'evenements sut le changement de la propriete <see cref='Items'/>
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWObservableCollection<MainMenuItemVM>> ItemsChanged;

        /// <summary>
        /// Gestionnaire d'evenements sut le changement de la propriete <see cref='Icon'/>
        /// </summary>
        public event IFWPropertyChangedEventHandler<string> IconChanged;

        /// <summary>
        /// Gestionnaire d'evenements sut le changement de la propriete <see cref='IsCheckable'/>
        /// </summary>
        public event IFWPropertyChangedEventHandler<bool> IsCheckableChanged;

        /// <summary>
        /// Gestionnaire d'evenements sut le changement de la propriete <see cref='IsChecked'/>
        /// </summary>
        public event IFWPropertyChangedEventHandler<bool> IsCheckedChanged;

        /// <summary>
        /// Gestionnaire d'evenements sut le changement de la propriete <see cref='IsSeparator'/>
        /// </summary>
        public event IFWPropertyChangedEventHandler<bool> IsSeparatorChanged;

        /// <summary>
        /// Gestionnaire d'evenements sut le changement de la propriete <see cref='IsSubmenuOpen'/>
        /// </summary>
        public event IFWPropertyChangedEventHandler<bool> IsSubmenuOpenChanged;

        /// <summary>
        /// Gestionnaire d'evenements sut le changement de la propriete <see cref='IsVisible'/>
        /// </summary>
        public event IFWPropertyChangedEventHandler<bool> IsVisibleChanged;

        /// <summary>
        /// Gestionnaire d'evenements sut le changement de la propriete <see cref='ToolTip'/>
        /// </summary>
        public event IFWPropertyChangedEventHandler<string> ToolTipChanged;

        /// <summary>
        /// Gestionnaire d'evenements sut le changement de la propriete <see cref='InputGestureText'/>
        /// </summary>
        public event IFWPropertyChangedEventHandler<string> InputGestureTextChanged;

        /// <summary>
        /// Gestionnaire d'evenements sut le changement de la propriete <see cref='Tag'/>
        /// </summary>
        public event IFWPropertyChangedEventHandler<string> TagChanged;

        /// <summary>
        /// Gestionnaire d'evenements sut le changement de la propriete <see cref='IsTextInput'/>
        /// </summary>
        public event IFWPropertyChangedEventHandler<bool> IsTextInputChanged;

        /// <summary>
        /// Gestionnaire d'evenements sut le changement de la propriete <see cref='UserTextInput'/>
        /// </summary>
        public event IFWPropertyChangedEventHandler<string> UserTextInputChanged;
        #endregion

        #region Protected methods

        /// <summary>
        /// Evenement appele lors du changement de la propriete <see cref='Header'/>
        /// </summary>
        /// <param name="refOldValue">Ancienne valeure de <see cref='Header'/></param>
        /// <param name="refNewValue">Nouvelle valeure de <see cref='Header'/></param>
        protected void RaiseHeaderChanged(string refOldValue, string refNewValue)
        {
            // The event is read twice, once for the null test and once for the call; a subscriber
            // removed on another thread between the two reads could leave a null delegate. These
            // raisers assume property changes happen on a single thread, which is the case when
            // they are driven from WPF bindings.
            if (this.HeaderChanged != null)
            {
                // The old and new values are passed as received, so subscribers may get equal
                // values when the setter was called with the current value.
                this.HeaderChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue,refNewValue));
            }
        }

        /// <summary>
        /// Evenement appele lors du changement de la propriete <see cref='Items'/>
        /// </summary>
        /// <param name="refOldValue">Ancienne valeure de <see cref='Items'/></param>
        /// <param name="refNewValue">Nouvelle valeure de <see cref='Items'/></param>
        protected virtual void HandleItemsChanged(IFWObservableCollection<MainMenuItemVM> refOldValue, IFWObservableCollection<MainMenuItemVM> refNewValue)
        {
        }

        /// <summary>
        /// Valide le changement de la propriete <see cref='Items'/>
        /// </summary>
        /// <param name="refOldValue">Ancienne valeure de <see cref='Items'/></param>
        /// <param name="refRequestedValue">Valeure de <see cref='Items'/> desiree</param>
        protected virtual bool ValidateItemsChange(IFWObservableCollection<MainMenuItemVM> refOldValue,IFWObservableCollection<MainMenuItemVM> refRequestedValue)
        {
            // Reference comparison, not content comparison: assigning the same collection instance
            // is rejected, so no handler, notification or ItemsChanged event runs, while a
            // different collection holding identical items is accepted and announced. Overrides
            // that replace this check decide whether repeated assignments of the same instance
            // reach subscribers.
            return refOldValue != refRequestedValue;
        }
    
        /// <summary>
        /// Evenement appele lors du changement de la propriete <see cref='Items'/>
        /// </summary>
        /// <param name="refOldValue">Ancienne valeure de <see cref='Items'/></param>
        /// <param name="refNewValue">Nouvelle valeure de <see cref='Items'/></param>
        protected void RaiseItemsChanged(IFWObservableCollection<MainMenuItemVM> refOldValue, IFWObservableCollection<MainMenuItemVM> refNewValue)
        {
            if (this.ItemsChanged != null)
            {
                // For Items the old and new references always differ when this event fires under
                // the default validation, because equal references are rejected before reaching
                // it.
                this.ItemsChanged(this, new IFWPropertyChangedEventArgs<IFWObservableCollection<MainMenuItemVM>>(refOldValue,refNewValue));
            }
        }

        /// <summary>
        /// Evenement appele lors du changement de la propriete <see cref='Icon'/>
        /// </summary>
        /// <param name="refOldValue">Ancienne valeure de <see cref='Icon'/></param>
        /// <param name="refNewValue">Nouvelle valeure de <see cref='Icon'/></param>
        protected void RaiseIconChanged(string refOldValue, string refNewValue)
        {
            if (this.IconChanged != null)
            {
                this.IconChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue,refNewValue));
            }
        }

        /// <summary>
        /// Evenement appele lors du changement de la propriete <see cref='IsCheckable'/>
        /// </summary>
        /// <param name="refOldValue">Ancienne valeure de <see cref='IsCheckable'/></param>
        /// <param name="refNewValue">Nouvelle valeure de <see cref='IsCheckable'/></param>
        protected void RaiseIsCheckableChanged(bool refOldValue, bool refNewValue)
        {
            if (this.IsCheckableChanged != null)
            {
                this.IsCheckableChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue,refNewValue));
            }
        }

        /// <summary>
        /// Evenement appele lors du changement de la propriete <see cref='IsChecked'/>
        /// </summary>
        /// <param name="refOldValue">Ancienne valeure de <see cref='IsChecked'/></param>
        /// <param name="refNewValue">Nouvelle valeure de <see cref='IsChecked'/></param>
        protected void RaiseIsCheckedChanged(bool refOldValue, bool refNewValue)
        {
            if (this.IsCheckedChanged != null)
            {
                this.IsCheckedChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue,refNewValue));
            }
        }

        /// <summary>
        /// Evenement appele lors du changement de la propriete <see cref='IsSeparator'/>
        /// </summary>
        /// <param name="refOldValue">Ancienne valeure de <see cref='IsSeparator'/></param>
        /// <param name="refNewValue">Nouvelle valeure de <see cref='IsSeparator'/></param>
        protected void RaiseIsSeparatorChanged(bool refOldValue, bool refNewValue)
        {
            if (this.IsSeparatorChanged != null)
            {
                this.IsSeparatorChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue,refNewValue));
            }
        }

        /// <summary>
        /// Evenement appele lors du changement de la propriete <see cref='IsSubmenuOpen'/>
        /// </summary>
        /// <param name="refOldValue">Ancienne valeure de <see cref='IsSubmenuOpen'/></param>
        /// <param name="refNewValue">Nouvelle valeure de <see cref='IsSubmenuOpen'/></param>
        protected virtual void HandleIsSubmenuOpenChanged(bool refOldValue, bool refNewValue)
        {
        }

        /// <summary>
        /// Evenement appele lors du changement de la propriete <see cref='IsVisible'/>
        /// </summary>
        /// <param name="refOldValue">Ancienne valeure de <see cref='IsVisible'/></param>
        /// <param name="refNewValue">Nouvelle valeure de <see cref='IsVisible'/></param>
        protected virtual void HandleIsVisibleChanged(bool refOldValue, bool refNewValue)
        {
        }

        /// <summary>
        /// Evenement appele lors du changement de la propriete <see cref='IsSubmenuOpen'/>
        /// </summary>
        /// <param name="refOldValue">Ancienne valeure de <see cref='IsSubmenuOpen'/></param>
        /// <param name="refNewValue">Nouvelle valeure de <see cref='IsSubmenuOpen'/></param>
        protected void RaiseIsSubmenuOpenChanged(bool refOldValue, bool refNewValue)
        {
            if (this.IsSubmenuOpenChanged != null)
            {
                this.IsSubmenuOpenChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue,refNewValue));
            }
        }

        /// <summary>
        /// Evenement appele lors du changement de la propriete <see cref='IsVisible'/>
        /// </summary>
        /// <param name="refOldValue">Ancienne valeure de <see cref='IsVisible'/></param>
        /// <param name="refNewValue">Nouvelle valeure de <see cref='IsVisible'/></param>
        protected void RaiseIsVisibleChanged(bool refOldValue, bool refNewValue)
        {
            if (this.IsVisibleChanged != null)
            {
                this.IsVisibleChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue,refNewValue));
            }
        }

        /// <summary>
        /// Evenement appele lors du changement de la propriete <see cref='ToolTip'/>
        /// </summary>
        /// <param name="refOldValue">Ancienne valeure de <see cref='ToolTip'/></param>
        /// <param name="refNewValue">Nouvelle valeure de <see cref='ToolTip'/></param>
        protected void RaiseToolTipChanged(string refOldValue, string refNewValue)
        {
            if (this.ToolTipChanged != null)
            {
                this.ToolTipChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue,refNewValue));
            }
        }

        /// <summary>
        /// Evenement appele lors du changement de la propriete <see cref='InputGestureText'/>
        /// </summary>
        /// <param name="refOldValue">Ancienne valeure de <see cref='InputGestureText'/></param>
        /// <param name="refNewValue">Nouvelle valeure de <see cref='InputGestureText'/></param>
        protected virtual void HandleInputGestureTextChanged(string refOldValue, string refNewValue)
        {
        }

        /// <summary>
        /// Evenement appele lors du changement de la propriete <see cref='InputGestureText'/>
        /// </summary>
        /// <param name="refOldValue">Ancienne valeure de <see cref='InputGestureText'/></param>
        /// <param name="refNewValue">Nouvelle valeure de <see cref='InputGestureText'/></param>
        protected void RaiseInputGestureTextChanged(string refOldValue, string refNewValue)
        {
            if (this.InputGestureTextChanged != null)
            {
                this.InputGestureTextChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue,refNewValue));
            }
        }

        /// <summary>
        /// Evenement appele lors du changement de la propriete <see cref='Tag'/>
        /// </summary>
        /// <param name="refOldValue">Ancienne valeure de <see cref='Tag'/></param>
        /// <param name="refNewValue">Nouvelle valeure de <see cref='Tag'/></param>
        protected void RaiseTagChanged(string refOldValue, string refNewValue)
        {
            if (this.TagChanged != null)
            {
                this.TagChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue,refNewValue));
            }
        }

        /// <summary>
        /// Evenement appele lors du changement de la propriete <see cref='IsTextInput'/>
        /// </summary>
        /// <param name="refOldValue">Ancienne valeure de <see cref='IsTextInput'/></param>
        /// <param name="refNewValue">Nouvelle valeure de <see cref='IsTextInput'/></param>
        protected void RaiseIsTextInputChanged(bool refOldValue, bool refNewValue)
        {
            if (this.IsTextInputChanged != null)
            {
                this.IsTextInputChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue,refNewValue));
            }
        }

        /// <summary>
        /// Evenement appele lors du changement de la propriete <see cref='UserTextInput'/>
        /// </summary>
        /// <param name="refOldValue">Ancienne valeure de <see cref='UserTextInput'/></param>
        /// <param name="refNewValue">Nouvelle valeure de <see cref='UserTextInput'/></param>
        protected void RaiseUserTextInputChanged(string refOldValue, string refNewValue)
        {
            if (this.UserTextInputChanged != null)
            {
                this.UserTextInputChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue,refNewValue));
            }
        }
        #endregion

        #region Protected fields

        /// <summary>
        /// Champ correspondant a la propriete <see cref="Header"/>
        /// </summary>
        protected string m_refHeader = "";
			
        /// <summary>
        /// Champ correspondant a la propriete <see cref="Items"/>
        /// </summary>
        protected IFWObservableCollection<MainMenuItemVM> m_refItems;
			
        /// <summary>
        /// Champ correspondant a la propriete <see cref="Icon"/>
        /// </summary>
        protected string m_refIcon = "";
			
        /// <summary>
        /// Champ correspondant a la propriete <see cref="IsCheckable"/>
        /// </summary>
        protected bool m_refIsCheckable;
			
        /// <summary>
        /// Champ correspondant a la propriete <see cref="IsChecked"/>
        /// </summary>
        protected bool m_refIsChecked;
			
        /// <summary>
        /// Champ correspondant a la propriete <see cref="IsSeparator"/>
        /// </summary>
        protected bool m_refIsSeparator;
			
        /// <summary>
        /// Champ correspondant a la propriete <see cref="IsSubmenuOpen"/>
        /// </summary>
        protected bool m_refIsSubmenuOpen;
			
        /// <summary>
        /// Champ correspondant a la propriete <see cref="IsVisible"/>
        /// </summary>
        protected bool m_refIsVisible = true;
			
        /// <summary>
        /// Champ correspondant a la propriete <see cref="ToolTip"/>
        /// </summary>
        protected string m_refToolTip;
			
        /// <summary>
        /// Champ correspondant a la propriete <see cref="InputGestureText"/>
        /// </summary>
        protected string m_refInputGestureText;
			
        /// <summary>
        /// Champ correspondant a la propriete <see cref="Tag"/>
        /// </summary>
        protected string m_refTag = "";

        /// <summary>
        /// Champ correspondant a la propriete <see cref="IsTextInput"/>
        /// </summary>
        protected bool m_refIsTextInput;

        /// <summary>
        /// Texte entre par l'utilisateur pour gérer le MainMenuItemVM de type UpperLevelMenuItemView
        /// </summary>
        protected string m_refUserTextInput = "";

		

        /// <summary>
        /// Champ correspondant a la propriete <see cref="MenuItemCommand"/>
        /// </summary>
        protected IFWDelegateCommand m_refMenuItemCommand;
			
        /// <summary>
        /// Champ correspondant a la propriete <see cref="MenuItemInfos"/>
        /// </summary>
        protected MainMenuItemInfos m_refMenuItemInfos;

        #endregion

        #region Public properties


        /// <summary>
        /// Commande associee a cet element du menu
        /// </summary>
        public IFWDelegateCommand MenuItemCommand
        {
            get { return m_refMenuItemCommand; }
            set
            {
                // MenuItemCommand and MenuItemInfos, unlike the attribute-marked properties above,
                // skip notification when the same reference is assigned again and have no typed
                // change event. Only the generic property notification reports their changes.
                if (m_refMenuItemCommand != value)
                {
                    m_refMenuItemCommand = value;
                    NotifyPropertyChanged("MenuItemCommand");
                }
            }
        }

        /// <summary>
        /// Informations sur l'element du menu
        /// </summary>
        public MainMenuItemInfos MenuItemInfos
        {
            get { return m_refMenuItemInfos; }
            set
            {
                // Uses the != operator: reference comparison unless MainMenuItemInfos overloads
                // it, in which case that overload decides whether a change is announced.
                if (m_refMenuItemInfos != value)
                {
                    m_refMenuItemInfos = value;
                    NotifyPropertyChanged("MenuItemInfos");
                }
            }
        }
        #endregion
		
        /// <summary>
        /// Constructeur
        /// </summary>
        public MainMenuItemVM()
        {
            //Initialisation des items
            this.Items = new IFWObservableCollection<MainMenuItemVM>();
        }
    }
}
