/*
 * Base view model for selector tree nodes that wrap a model, a services locator, a selection flag,
 * icon names and a Select command. Each setter acts only on a real change: it runs a Handle hook,
 * raises the property notification, then raises a typed event carrying the old and new values.
 * Selection moves through tree events. The Select command raises ItemClicked and then sets
 * IsSelected, and becoming selected raises ItemSelected. A SelectItemForModel broadcast lets each
 * item mark itself selected or not by comparing models. The constructor wires up the command and
 * the broadcast handler, and Dispose tears them down.
 */
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.Presentation.Model.Common;
using SellaNex.ServicesLocator.Interfaces;
using System;

namespace SellaNex.Composer.ViewModel.Selector
{
    public class TreeItemVM : IFWTreeViewModel
    {
        #region Fields

        protected IIFWServicesLocator m_refServicesLocator;
        protected Boolean m_refIsSelected;
        protected AbstractModel m_refModel;
        /// <summary>
        /// Default icon resource names, shown until a subclass assigns others.
        /// </summary>
        protected String m_refIcon = "SmallIFWPluginIcon";
        protected String m_refIconOver = "SmallIFWPluginIconOver";
        protected IFWDelegateCommand m_refSelect;

        #endregion


        #region Properties

        public IIFWServicesLocator ServicesLocator
        {
            get
            {
                return m_refServicesLocator;
            }
            set
            {
                IIFWServicesLocator refOldValue = m_refServicesLocator;
                // Subclasses can veto a change here. The default accepts only a different
                // instance, so reassigning the same locator does nothing.
                if (ValidateServicesLocatorChange(refOldValue, value))
                {
                    m_refServicesLocator = value;
                    HandleServicesLocatorChanged(refOldValue, m_refServicesLocator);
                    NotifyPropertyChanged("ServicesLocator");
                    RaiseServicesLocatorChanged(refOldValue, m_refServicesLocator);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<IIFWServicesLocator> ServicesLocatorChanged;

        protected void RaiseServicesLocatorChanged(IIFWServicesLocator refOldValue, IIFWServicesLocator refNewValue)
        {
            if (ServicesLocatorChanged != null)
            {
                ServicesLocatorChanged(this, new IFWPropertyChangedEventArgs<IIFWServicesLocator>(refOldValue, refNewValue));
            }
        }

        protected virtual Boolean ValidateServicesLocatorChange(IIFWServicesLocator refOldValue, IIFWServicesLocator refRequestedValue)
        {
            return (refOldValue != refRequestedValue);
        }



        public Boolean IsSelected
        {
            get
            {
                return m_refIsSelected;
            }
            set
            {
                bool refOldValue = m_refIsSelected;
                // Setting the current value again raises no hook, notification or event.
                if (m_refIsSelected != value)
                {
                    m_refIsSelected = value;
                    // The hook runs first, so the ItemSelected tree event goes out before bindings
                    // see the new value.
                    HandleIsSelectedChanged(refOldValue, m_refIsSelected);
                    NotifyPropertyChanged("IsSelected");
                    RaiseIsSelectedChanged(refOldValue, m_refIsSelected);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<bool> IsSelectedChanged;

        protected void RaiseIsSelectedChanged(bool refOldValue, bool refNewValue)
        {
            if (IsSelectedChanged != null)
            {
                IsSelectedChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }

        }

        public AbstractModel Model
        {
            get
            {
                return m_refModel;
            }
            set
            {
                AbstractModel refOldValue = m_refModel;
                if (m_refModel != value)
                {
                    m_refModel = value;
                    HandleModelChanged(refOldValue, m_refModel);
                    NotifyPropertyChanged("Model");
                    RaiseModelChanged(refOldValue, m_refModel);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<AbstractModel> ModelChanged;

        protected void RaiseModelChanged(AbstractModel refOldValue, AbstractModel refNewValue)
        {
            if (ModelChanged != null)
            {
                ModelChanged(this, new IFWPropertyChangedEventArgs<AbstractModel>(refOldValue, refNewValue));
            }
        }


        public String Icon
        {
            get
            {
                return m_refIcon;
            }
            set
            {
                if (m_refIcon != value)
                {
                    m_refIcon = value;
                    NotifyPropertyChanged("Icon");
                }
            }
        }

        public String IconOver
        {
            get
            {
                return m_refIconOver;
            }
            set
            {
                if (m_refIconOver != value)
                {
                    m_refIconOver = value;
                    NotifyPropertyChanged("IconOver");
                }
            }
        }


        public IFWDelegateCommand Select
        {
            get
            {
                return m_refSelect;
            }
            // Unlike the other setters, this one has no Handle hook, only the notification and the
            // typed event.
            set
            {
                IFWDelegateCommand refOldValue = m_refSelect;
                if (m_refSelect != value)
                {
                    m_refSelect = value;
                    NotifyPropertyChanged("Select");
                    RaiseSelectChanged(refOldValue, m_refSelect);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<IFWDelegateCommand> SelectChanged;

        protected void RaiseSelectChanged(IFWDelegateCommand refOldValue, IFWDelegateCommand refNewValue)
        {
            if (SelectChanged != null)
            {
                SelectChanged(this, new IFWPropertyChangedEventArgs<IFWDelegateCommand>(refOldValue, refNewValue));
            }
        }

        #endregion


        #region Constructors

        /// <summary>
        /// Leaves the item without a command or tree handler; only the two-argument constructor
        /// wires them.
        /// </summary>
        protected TreeItemVM()
            : base()
        {

        }

        /// <summary>
        /// Because the locator and model are assigned through their setters, their change hooks,
        /// notifications and events fire during construction.
        /// </summary>
        protected TreeItemVM(AbstractModel refModel, IIFWServicesLocator refServicesLocator)
            : this()
        {
            ServicesLocator = refServicesLocator;
            Model = refModel;
            Select = new IFWDelegateCommand(ExecuteSelect, CanExecuteSelect);
            // Subscribes to model-based selection broadcasts so that selection can be driven from
            // a model rather than from a click.
            AddTreeEventHandler(SelectItemForModelEventArgs.Event, new IFWTreeEventHandler<SelectItemForModelEventArgs>(OnSelectItemForModel));
        }

        #endregion


        #region Handlers

        protected void OnSelectItemForModel(IFWTreeViewModel refSource, SelectItemForModelEventArgs refArgs)
        {
            // Each item receiving the broadcast updates itself: the item whose model matches with
            // == becomes selected and every other item is deselected. If two items wrap the same
            // model, both end up selected.
            if (refArgs.Model == Model)
            {
                IsSelected = true;
            }
            else
            {
                IsSelected = false;
            }
        }

        protected virtual Boolean CanExecuteSelect(object objParameter)
        {
            return true;
        }

        protected virtual void ExecuteSelect(object objParameter)
        {
            // The click is reported before the check, so ItemClicked is raised even when a
            // subclass's CanExecuteSelect returns false. The base check always allows selection.
            RaiseEvent(new ItemClickedEventArgs(this));
            if (CanExecuteSelect(objParameter))
            {
                IsSelected = true;
            }
        }

        #endregion


        #region Handling value changes

        protected virtual void HandleServicesLocatorChanged(IIFWServicesLocator refOldValue, IIFWServicesLocator refNewValue)
        {
        }

        protected virtual void HandleModelChanged(AbstractModel refOldValue, AbstractModel refNewValue)
        {
        }

        protected virtual void HandleIsSelectedChanged(bool refOldValue, bool refNewValue)
        {
            // Only selection raises a tree event; deselection is reported only through the
            // notification and IsSelectedChanged.
            if (refNewValue)
            {
                RaiseEvent(new ItemSelectedEventArgs(this));
            }
        }

        #endregion


        #region IDisposable override

        public override void Dispose()
        {
            // The command and model are cleared through their setters, so SelectChanged and
            // ModelChanged still fire before the base disposal runs.
            Select = null;
            RemoveTreeEventHandler(SelectItemForModelEventArgs.Event, new IFWTreeEventHandler<SelectItemForModelEventArgs>(OnSelectItemForModel));
            Model = null;
            base.Dispose();
        }

        #endregion
    

    }
}
