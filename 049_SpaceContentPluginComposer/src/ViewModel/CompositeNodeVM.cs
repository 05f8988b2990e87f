/*
 * Wraps a CompositeModel as a tree node view model and keeps the node's name, lock state,
 * visibility, icons and cross-reference indicators in step with the design composite that the
 * composite manager returns for that model. Setting CompositeModel drives everything. It resolves
 * Composite, whose setter hooks name, icon and property-collection events and builds Indicators,
 * and it picks the composite's "Visible" property, whose setter hooks that property's value
 * events. Each property setter compares, stores, calls its Handle method, notifies, then raises
 * its typed event, so handlers already see the new field value. Edits made on the node (IsVisible,
 * IsLocked, Name) are pushed back to the composite, or to every selected composite when more than
 * one item is selected.
 */
using SellaNex.Composer.Common;
using SellaNex.Composer.Common.Interfaces.Services;
using SellaNex.Composer.Common.Referencing.CrossReferences;
using SellaNex.Composer.Contracts.Services;
using SellaNex.Composer.Extensibility.Helpers;
using SellaNex.Events;
using SellaNex.MVVM.ViewModel;
using SellaNex.Presentation.Model.Common;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.SystemCore;
using System;

namespace SpaceContent.Plugin.Composer.ViewModel
{
	public class CompositeNodeVM : BaseNodeVM
	{
		#region Properties

        #region CompositeModel

        /// <summary>
        /// Event triggered when the <see cref="CompositeModel"/> property is changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<CompositeModel> CompositeModelChanged;

        /// <summary>
        /// Assigning a different model runs HandleCompositeModelChanged before notification, which
        /// detaches the old Composite and resolves a new one. Assigning the instance already held
        /// does nothing, and assigning null, as Dispose does, only detaches.
        /// </summary>
        public CompositeModel CompositeModel
        {
            get { return m_refCompositeModel; }
            set
            {
                CompositeModel refOldValue = m_refCompositeModel;
                if ( m_refCompositeModel != value )
                {
                    m_refCompositeModel = value;
                    HandleCompositeModelChanged( refOldValue, m_refCompositeModel );

                    NotifyPropertyChanged( "CompositeModel" );
                    RaiseCompositeModelChanged( refOldValue, m_refCompositeModel );
                }
            }
        }

        /// <summary>
        /// Used to trigger the <see cref="CompositeModelChanged"/> event
        /// </summary>
        protected void RaiseCompositeModelChanged( CompositeModel refOldValue, CompositeModel refNewValue )
        {
            if ( CompositeModelChanged != null )
            {
                CompositeModelChanged( this, new IFWPropertyChangedEventArgs<CompositeModel>( refOldValue, refNewValue ) );
            }
        }

        /// <summary>
        /// Stores the <see cref="CompositeModel"/> property value
        /// </summary>
        protected CompositeModel m_refCompositeModel;

        #endregion

		#region Composite

        /// <summary>
        /// Event triggered when the <see cref="Composite"/> property is changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<DesignLocalCompositeVM> CompositeChanged;

        /// <summary>
        /// Within this class it is set by HandleCompositeModelChanged and Dispose. Its handler
        /// moves event subscriptions and the "CNd_C" reference from the old composite to the new
        /// one, and refreshes NameProperty, Indicators, selection, lock state and icons.
        /// </summary>
        public DesignLocalCompositeVM Composite
		{
			get { return m_refComposite; }
			set
            {
                DesignLocalCompositeVM refOldValue = m_refComposite;
                if ( m_refComposite != value )
                {
                    m_refComposite = value;
                    HandleCompositeChanged( refOldValue, m_refComposite );

                    NotifyPropertyChanged( "Composite" );
                    RaiseCompositeChanged( refOldValue, m_refComposite );
                }
            }
		}
		 
		/// <summary>
        /// Used to trigger the <see cref="CompositeChanged"/> event
        /// </summary>
        protected void RaiseCompositeChanged( DesignLocalCompositeVM refOldValue, DesignLocalCompositeVM refNewValue )
        {
            if ( CompositeChanged != null )
            {
                CompositeChanged( this, new IFWPropertyChangedEventArgs<DesignLocalCompositeVM>( refOldValue, refNewValue ) );
            }
        }

		/// <summary>
		/// Stores the <see cref="Composite"/> property value
		/// </summary>
		protected DesignLocalCompositeVM m_refComposite;

		#endregion

		#region Name

        /// <summary>
        /// Event triggered when the <see cref="Name"/> property is changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<string> NameChanged;

        /// <summary>
        /// Works both ways. UpdateName writes it from NameProperty's current value, and a write
        /// from the view goes through HandleNameChanged back into NameProperty.
        /// </summary>
        public string Name
		{
			get { return m_refName; }
			set
            {
                var refOldValue = m_refName;
                if ( m_refName != value )
                {
                    m_refName = value;
                    HandleNameChanged( refOldValue, m_refName );

                    NotifyPropertyChanged( "Name" );
                    RaiseNameChanged( refOldValue, m_refName );
                }
            }
		}

        /// <summary>
        /// Used to trigger the <see cref="NameChanged"/> event
        /// </summary>
        protected void RaiseNameChanged( string refOldValue, string refNewValue )
        {
            if ( NameChanged != null )
            {
                NameChanged( this, new IFWPropertyChangedEventArgs<string>( refOldValue, refNewValue ) );
            }
        }

		/// <summary>
		/// Stores the <see cref="Name"/> property value
		/// </summary>
		protected string m_refName = "";
		 
		#endregion

        #region NameProperty

        /// <summary>
        /// Event triggered when the <see cref="NameProperty"/> property is changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<DesignNamePropertyVM> NamePropertyChanged;

        /// <summary>
        /// Found by the name "Name" on the composite, and replaced when the composite's Properties
        /// collection adds or removes it. Every change moves the ValueChanged subscription and
        /// recomputes Name.
        /// </summary>
        public DesignNamePropertyVM NameProperty
        {
            get { return m_refNameProperty; }
            set
            {
                DesignNamePropertyVM refOldValue = m_refNameProperty;
                if ( m_refNameProperty != value )
                {
                    m_refNameProperty = value;
                    HandleNamePropertyChanged( refOldValue, m_refNameProperty );

                    NotifyPropertyChanged( "NameProperty" );
                    RaiseNamePropertyChanged( refOldValue, m_refNameProperty );
                }
            }
        }

        /// <summary>
        /// Used to trigger the <see cref="NamePropertyChanged"/> event
        /// </summary>
        protected void RaiseNamePropertyChanged( DesignNamePropertyVM refOldValue, DesignNamePropertyVM refNewValue )
        {
            if ( NamePropertyChanged != null )
            {
                NamePropertyChanged( this, new IFWPropertyChangedEventArgs<DesignNamePropertyVM>( refOldValue, refNewValue ) );
            }
        }

        /// <summary>
        /// Stores the <see cref="NameProperty"/> property value
        /// </summary>
        protected DesignNamePropertyVM m_refNameProperty;

        #endregion

		#region IsRenaming

        /// <summary>
        /// Event triggered when the <see cref="IsRenaming"/> property is changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<bool> IsRenamingChanged;

        /// <summary>
        /// Cleared by every selection or unselection event. Turning it on marks the name property
        /// as renamed via HandleIsRenamingChanged.
        /// </summary>
        public bool IsRenaming
        {
            get { return m_refIsRenaming; }
            set
            {
                bool refOldValue = m_refIsRenaming;
                if ( m_refIsRenaming != value )
                {
                    m_refIsRenaming = value;
                    HandleIsRenamingChanged( refOldValue, m_refIsRenaming );

                    NotifyPropertyChanged( "IsRenaming" );
                    RaiseIsRenamingChanged( refOldValue, m_refIsRenaming );
                }
            }
        }

        /// <summary>
        /// Used to trigger the <see cref="IsRenamingChanged"/> event
        /// </summary>
        protected void RaiseIsRenamingChanged( bool refOldValue, bool refNewValue )
        {
            if ( IsRenamingChanged != null )
            {
                IsRenamingChanged( this, new IFWPropertyChangedEventArgs<bool>( refOldValue, refNewValue ) );
            }
        }

        /// <summary>
        /// Stores the <see cref="IsRenaming"/> property value
        /// </summary>
        protected bool m_refIsRenaming;

		#endregion

		#region Indicators

        /// <summary>
        /// Event triggered when the <see cref="Indicators"/> property is changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<CrossReferenceIndicatorsVM> IndicatorsChanged;

        /// <summary>
        /// Created per composite in HandleCompositeChanged and cleared when the composite goes
        /// away. Its handler adds and removes the "CNd_I" reference on the indicator objects as
        /// they come and go.
        /// </summary>
        public CrossReferenceIndicatorsVM Indicators
        {
            get { return m_refIndicators; }
            set
            {
                CrossReferenceIndicatorsVM refOldValue = m_refIndicators;
                if ( m_refIndicators != value )
                {
                    m_refIndicators = value;
                    HandleIndicatorsChanged( refOldValue, m_refIndicators );

                    NotifyPropertyChanged( "Indicators" );
                    RaiseIndicatorsChanged( refOldValue, m_refIndicators );
                }
            }
        }

        /// <summary>
        /// Used to trigger the <see cref="IndicatorsChanged"/> event
        /// </summary>
        protected void RaiseIndicatorsChanged( CrossReferenceIndicatorsVM refOldValue, CrossReferenceIndicatorsVM refNewValue )
        {
            if ( IndicatorsChanged != null )
            {
                IndicatorsChanged( this, new IFWPropertyChangedEventArgs<CrossReferenceIndicatorsVM>( refOldValue, refNewValue ) );
            }
        }

        /// <summary>
        /// Stores the <see cref="Indicators"/> property value
        /// </summary>
        protected CrossReferenceIndicatorsVM m_refIndicators;
         
        #endregion

        #region IsLocked

        /// <summary>
        /// Unlike most properties here it raises no typed change event. It is mirrored from
        /// Composite.IsLockedChanged and pushed back to the composite, or to all selected
        /// composites, by HandleIsLockedChanged.
        /// </summary>
        public bool IsLocked
        {
            get { return m_refIsLocked; }
            set
            {
                bool refOldValue = m_refIsLocked;
                if ( m_refIsLocked != value )
                {
                    m_refIsLocked = value;
                    HandleIsLockedChanged( refOldValue, m_refIsLocked );

                    NotifyPropertyChanged( "IsLocked" );
                }
            }
        }

        /// <summary>
        /// Stores the <see cref="IsLocked"/> property value
        /// </summary>
        protected bool m_refIsLocked;

        #endregion

		#region IsVisible

		/// <summary>
		/// Raises no typed change event either. Writes from the view go to the Visible property
		/// through HandleIsVisibleChanged. UpdateNodeVisibility writes it from the property with
		/// m_bIgnoreVisibilityChanges set, so that value is not written straight back.
		/// </summary>
		public bool IsVisible
		{
			get { return m_refIsVisible; }
			set
			{
				bool refOldValue = m_refIsVisible;
				if ( m_refIsVisible != value )
				{
					m_refIsVisible = value;
					HandleIsVisibleChanged( refOldValue, m_refIsVisible );

					NotifyPropertyChanged( "IsVisible" );
				}
			}
		}

		/// <summary>
		/// Stores the <see cref="IsVisible"/> property value
		/// </summary>
		protected bool m_refIsVisible = true;

		/// <summary>
		/// Set while the node visibility is updated from the visibility property
		/// </summary>
		private bool m_bIgnoreVisibilityChanges;

		#endregion

		#region IsVisibilityBinded

		/// <summary>
		/// True while the assigned value of the Visible property is a DesignBindingValueVM. It is
		/// set only from the visibility handlers and has no Handle method or typed event.
		/// </summary>
		public bool IsVisibilityBinded
		{
			get { return m_refIsVisibilityBinded; }
			set
			{
				if ( m_refIsVisibilityBinded != value )
				{
					m_refIsVisibilityBinded = value;
					NotifyPropertyChanged( "IsVisibilityBinded" );
				}
			}
		}

		/// <summary>
		/// Stores the <see cref="IsVisibilityBinded"/> property value
		/// </summary>
		protected bool m_refIsVisibilityBinded;

		#endregion

		#region VisibilityProperty

        /// <summary>
        /// Event triggered when the <see cref="VisibilityProperty"/> property is changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<DesignPropertyVM> VisibilityPropertyChanged;

        /// <summary>
        /// The composite's property named "Visible", looked up again after consolidation. Its
        /// handler moves the CurrentValueChanged and ValueChanged subscriptions and refreshes
        /// IsVisible and IsVisibilityBinded.
        /// </summary>
        public DesignPropertyVM VisibilityProperty
        {
            get { return m_refVisibilityProperty; }
            set
            {
                DesignPropertyVM refOldValue = m_refVisibilityProperty;
                if ( m_refVisibilityProperty != value )
                {
                    m_refVisibilityProperty = value;
                    HandleVisibilityPropertyChanged( refOldValue, m_refVisibilityProperty );

                    NotifyPropertyChanged( "VisibilityProperty" );
                    RaiseVisibilityPropertyChanged( refOldValue, m_refVisibilityProperty );
                }
            }
        }

        /// <summary>
        /// Used to trigger the <see cref="VisibilityPropertyChanged"/> event
        /// </summary>
        protected void RaiseVisibilityPropertyChanged( DesignPropertyVM refOldValue, DesignPropertyVM refNewValue )
        {
            if ( VisibilityPropertyChanged != null )
            {
                VisibilityPropertyChanged( this, new IFWPropertyChangedEventArgs<DesignPropertyVM>( refOldValue, refNewValue ) );
            }
        }

        /// <summary>
        /// Stores the <see cref="VisibilityProperty"/> property value
        /// </summary>
        protected DesignPropertyVM m_refVisibilityProperty;

		#endregion

		#endregion

		#region Constructors

		/// <summary>
		/// The model is assigned only after the base constructor has run, so
		/// HandleCompositeModelChanged finds the base part ready. A null model leaves Composite and
		/// VisibilityProperty unset.
		/// </summary>
		public CompositeNodeVM( IIFWServicesLocator refServicesLocator, CompositeModel refCompositeModel )
			: base( refServicesLocator )
		{
            CompositeModel = refCompositeModel;
		}

		#endregion

		#region Event handling

        #region Design Composite

        /// <summary>
        /// Refreshes Icon and IconOver whenever the composite swaps its icon set.
        /// </summary>
        protected void OnIconsSetChanged( object sender, EventArgs e )
        {
            UpdateIcons();
        }

        protected void OnCompositePropertiesItemAdded(object sender, IFWGenericEventArgs<object> e)
        {
            // Precondition: added items are DesignPropertyVM instances with a Definition, since
            // the cast result is dereferenced without a check. Only an item whose definition is
            // named "Name" becomes NameProperty, and if it is not a DesignNamePropertyVM,
            // NameProperty becomes null.
            DesignNamedValueVM refCompositeProperty = e.Param as DesignPropertyVM;
            if (refCompositeProperty.Definition.Name == "Name")
            {
                NameProperty = e.Param as DesignNamePropertyVM;
            }
        }

        protected void OnCompositePropertiesItemRemoved(object sender, IFWGenericEventArgs<object> e)
        {
            // Reference comparison: only removing the exact object held as NameProperty clears it.
            // Clearing it then sets Name to an empty string through HandleNamePropertyChanged and
            // UpdateName.
            if (e.Param == NameProperty)
            {
                NameProperty = null;
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Any change to the name property's assigned value re-reads it into Name.
        /// </summary>
        protected void OnNamePropertyValueChanged(object sender, IFWPropertyChangedEventArgs<DesignValueVM> args)
        {
            UpdateName();
        }

        #endregion

        #region Selection Service

        /// <summary>
        /// The base handler runs first. The node then marks itself selected only when the selected
        /// item is its own composite, but renaming is cancelled on any selection change, even one
        /// about another item.
        /// </summary>
        protected override void OnSelectionServiceItemSelected(object sender, IFWGenericEventArgs<ISelectableObject> e)
        {
            base.OnSelectionServiceItemSelected(sender, e);

            // Select the composite if required
            if (e.Param == Composite)
            {
                IsSelected = true;
            }

            IsRenaming = false;
        }

        /// <summary>
        /// Mirrors the selection handler: the base handler runs first, IsSelected is cleared only
        /// for this node's own composite, and renaming is cancelled for any item.
        /// </summary>
        protected override void OnSelectionServiceItemUnselected(object sender, IFWGenericEventArgs<ISelectableObject> e)
        {
            base.OnSelectionServiceItemUnselected(sender, e);

            // Unselect the composite if required
            if (e.Param == Composite)
            {
                IsSelected = false;
            }

            IsRenaming = false;
        }
        
        #endregion
        
        #region IsLocked

        /// <summary>
        /// With more than one item selected, the new lock state is copied to every selected
        /// DesignLocalCompositeVM. Otherwise only this node's composite is written, and only when
        /// it differs. Example: the composite raises IsLockedChanged(true),
        /// Composite_IsLockedChanged sets IsLocked = true, and this handler finds
        /// Composite.IsLocked already true and writes nothing back.
        /// </summary>
        protected virtual void HandleIsLockedChanged(bool refOldValue, bool refNewValue)
        {
            if (ServicesLocator != null)
            {
                IFWObservableCollection<ISelectableObject> selection = ServicesLocator.Resolve<ISelectionService>().Selection;
                if (selection.Count > 1)
                {
                    foreach (ISelectableObject selectedItem in selection)
                    {
                        if (selectedItem is DesignLocalCompositeVM)
                            (selectedItem as DesignLocalCompositeVM).IsLocked = refNewValue;
                    }
                }
                else if (Composite.IsLocked != refNewValue)
                    Composite.IsLocked = refNewValue;
            }
        }

        #endregion

		#region IsVisible

		/// <summary>
		/// Skipped while UpdateNodeVisibility copies the property value in, so only changes made on
		/// the node reach the model. The writes sit between one start and one stop of undo action
		/// recording. With a multi-selection, each selected composite's Visible property gets an
		/// explicit value; otherwise this node's VisibilityProperty does. Example: three composites
		/// selected and the node toggled to false sets Visible = false on all three.
		/// </summary>
		protected virtual void HandleIsVisibleChanged( bool refOldValue, bool refNewValue )
		{
			if ( ServicesLocator != null && !m_bIgnoreVisibilityChanges )
			{
				UndoHelper.TryStartActionRecording( ServicesLocator, "Set visibility from scene structure control." );
                IFWObservableCollection<ISelectableObject> selection = ServicesLocator.Resolve<ISelectionService>().Selection;
                if (selection.Count > 1)
                {
                    foreach (ISelectableObject selectedItem in selection)
                    {
                        if (selectedItem is DesignLocalCompositeVM)
                        {
                            DesignPropertyVM property = (selectedItem as DesignLocalCompositeVM).GetProperty("Visible");
                            if (property != null)
                                property.SetValue(new DesignExplicityValueVM(refNewValue));
                        }
                    }
                }
                else if (VisibilityProperty != null)
                    VisibilityProperty.SetValue(new DesignExplicityValueVM(refNewValue));

				UndoHelper.TryStopActionRecording( ServicesLocator, null );
			}
		}

		#endregion

        /// <summary>
        /// Handler of the <see cref="CompositeModelChanged"/> event
        /// </summary>
        protected virtual void HandleCompositeModelChanged( CompositeModel refOldValue, CompositeModel refNewValue )
        {
            // For the old model, the lock and consolidation handlers are removed before Composite
            // is cleared. VisibilityProperty is cleared even when Composite was already null.
            if ( refOldValue != null )
            {
                if ( Composite != null )
                {
                    Composite.IsLockedChanged -= new IFWPropertyChangedEventHandler<bool>( Composite_IsLockedChanged );
                    Composite.ConsolidationPerformed -= OnCompositeConsolidationPerformed;

                    Composite = null;
                }

                VisibilityProperty = null;
            }
            
            if ( refNewValue != null )
            {
                // The result is dereferenced at once, so the manager is expected to return a
                // composite for every non-null model. The "CNd_HCMC" tag given to
                // GetDesignComposite is removed at the end of this block, after the Composite
                // setter has already added "CNd_C".
                Composite = ServicesLocator.Resolve<IDesignCompositeManager>().GetDesignComposite(refNewValue, "CNd_HCMC");
                Composite.IsLockedChanged += new IFWPropertyChangedEventHandler<bool>( Composite_IsLockedChanged );
                Composite.ConsolidationPerformed += OnCompositeConsolidationPerformed;

                // Assigning VisibilityProperty here hooks its value events and copies its current
                // value into IsVisible.
                VisibilityProperty = Composite.GetProperty("Visible");

                if (Composite != null)
                    Composite.RemoveReference( "CNd_HCMC" );
            }
        }

        /// <summary>
        /// Handler of the <see cref="VisibilityPropertyChanged"/> event
        /// </summary>
        protected virtual void HandleVisibilityPropertyChanged( DesignPropertyVM refOldValue, DesignPropertyVM refNewValue )
        {
		    // Unhooks from the outgoing property before any subscription is made on the incoming
		    // one, so a replaced property no longer drives this node.
		    if ( refOldValue != null )
		    {
			    refOldValue.CurrentValueChanged -= OnVisibilityCurrentValueChanged;
                refOldValue.ValueChanged -= OnVisibilityValueChanged;
		    }

            if (refNewValue != null)
            {
				// UpdateNodeVisibility reads VisibilityProperty, which the setter has already
				// stored, so IsVisible reflects the new property before its events are hooked.
				UpdateNodeVisibility();
				IsVisibilityBinded = refNewValue.Value is DesignBindingValueVM;
		        refNewValue.CurrentValueChanged += OnVisibilityCurrentValueChanged;
                refNewValue.ValueChanged += OnVisibilityValueChanged;
            }
        }

	    private void OnVisibilityValueChanged( object sender, IFWPropertyChangedEventArgs<DesignValueVM> args )
	    {
		    // Tracks whether the assigned value, not the computed current value, is a binding.
		    IsVisibilityBinded = args.NewValue is DesignBindingValueVM;
	    }

	    private void OnVisibilityCurrentValueChanged( object sender, IFWPropertyChangedEventArgs<object> args )
		{
			UpdateNodeVisibility();
		}

		/// <summary>
		/// Update the node visibility from the current visibility target value
		/// </summary>
		private void UpdateNodeVisibility()
		{
			// The flag is raised around the IsVisible write so HandleIsVisibleChanged neither
			// records an undo action nor pushes the value back. Example: a binding switches
			// CurrentValue to "False"; ToString gives "False", TryParse yields false, IsVisible
			// becomes false, and nothing is written to the model. A value such as "1" does not
			// parse, so IsVisible stays as it was.
			m_bIgnoreVisibilityChanges = true;

			bool bVisible;
            if ( VisibilityProperty != null && VisibilityProperty.CurrentValue != null && bool.TryParse( VisibilityProperty.CurrentValue.ToString(), out bVisible ) )
                IsVisible = bVisible;

			m_bIgnoreVisibilityChanges = false;
		}

        private void OnCompositeConsolidationPerformed( object sender, EventArgs e )
        {
            // Consolidation can replace the composite's properties, so the Visible property is
            // looked up again. If the same object comes back, the setter does nothing.
            VisibilityProperty = Composite.GetProperty( "Visible" );
        }

        private void Composite_IsLockedChanged(object sender, IFWPropertyChangedEventArgs<bool> args)
        {
            // Mirrors the composite's lock state. HandleIsLockedChanged then finds the composite
            // already matching when a single item is selected.
            IsLocked = args.NewValue;
        }

        /// <summary>
        /// Handler of the <see cref="CompositeChanged"/> event
        /// </summary>
        protected virtual void HandleCompositeChanged( DesignLocalCompositeVM refOldValue, DesignLocalCompositeVM refNewValue )
        {
            // Tears down the old composite before wiring the new one. It unhooks icon and
            // property-collection events, clears NameProperty and Indicators (which releases
            // "CNd_I"), and removes "CNd_C". For a new composite it copies its selection and lock
            // state and adds "CNd_C". UpdateIcons runs in both cases, but it keeps the previous
            // icons when the new composite is null.
            if (refOldValue != null)
            {
                refOldValue.IconsSetChanged -= OnIconsSetChanged;

                if (refOldValue.Properties != null)
                {
                    refOldValue.Properties.ItemAdded -= OnCompositePropertiesItemAdded;
                    refOldValue.Properties.ItemRemoved -= OnCompositePropertiesItemRemoved;
                }

                NameProperty = null;

                Indicators = null;

                refOldValue.RemoveReference("CNd_C");
            }

            if (refNewValue != null)
            {
                // NameProperty is taken from GetProperty before ItemAdded is hooked, so the
                // initial name comes from here. Later additions arrive through
                // OnCompositePropertiesItemAdded. A "Name" property of another type gives null.
                NameProperty = refNewValue.GetProperty("Name") as DesignNamePropertyVM;
                
                refNewValue.IconsSetChanged += OnIconsSetChanged;

                if (refNewValue.Properties != null)
                {
                    refNewValue.Properties.ItemAdded += OnCompositePropertiesItemAdded;
                    refNewValue.Properties.ItemRemoved += OnCompositePropertiesItemRemoved;
                }

                // A fresh indicators object is built for each composite, and the Indicators setter
                // adds "CNd_I" to it.
                Indicators = new CrossReferenceIndicatorsVM( ServicesLocator, refNewValue );

                IsSelected = refNewValue.IsSelected;
                IsLocked = refNewValue.IsLocked;

                refNewValue.AddReference("CNd_C");
            }

            UpdateIcons();
        }

        /// <summary>
        /// Handler of the <see cref="NamePropertyChanged"/> event
        /// </summary>
        protected virtual void HandleNamePropertyChanged( DesignNamePropertyVM refOldValue, DesignNamePropertyVM refNewValue )
        {
            // Moves the ValueChanged subscription to the new property and recomputes Name, which
            // becomes an empty string when the property is null.
            if ( refOldValue != null )
            {
                refOldValue.ValueChanged -= OnNamePropertyValueChanged;
            }

            if ( refNewValue != null )
            {
                refNewValue.ValueChanged += OnNamePropertyValueChanged;
            }

            UpdateName();
        }

        /// <summary>
        /// Handler of the <see cref="NameChanged"/> event
        /// </summary>
        protected virtual void HandleNameChanged( string refOldValue, string refNewValue )
        {
			// Writes a new name back to the model. The check compares references, so a Name that
			// UpdateName took from CurrentValue is the same object and is not written again. A
			// null Name resets the property to its default value, with no undo recording around
			// it.
			if (NameProperty != null)
			{
				if (refNewValue != null)
				{
					if (NameProperty.CurrentValue != (object)refNewValue)
					{
						UndoHelper.TryStartActionRecording(ServicesLocator, "Renaming item");
                        NameProperty.SetValue(new DesignExplicityValueVM( refNewValue ) );
						UndoHelper.TryStopActionRecording(ServicesLocator);
					}
				}
				else
					NameProperty.SetValue(new DesignDefaultValueVM());
			}
        }

        /// <summary>
        /// Handler of the <see cref="IsRenamingChanged"/> event
        /// </summary>
        protected virtual void HandleIsRenamingChanged( bool refOldValue, bool refNewValue )
        {
            // Only the false-to-true edge marks the property as renamed. Ending a rename leaves
            // HasBeenRenamed as it is.
            if ( !refOldValue && refNewValue )
            {
                if ( NameProperty != null )
                {
                    NameProperty.HasBeenRenamed = true;
                }
            }
        }

        /// <summary>
        /// Handler of the <see cref="IndicatorsChanged"/> event
        /// </summary>
        protected virtual void HandleIndicatorsChanged( CrossReferenceIndicatorsVM refOldValue, CrossReferenceIndicatorsVM refNewValue )
        {
            // The tag moves with the value: the outgoing indicators lose "CNd_I" and the incoming
            // ones gain it, so the node's tag sits only on the indicators object it holds.
            if ( refOldValue != null )
            {
                refOldValue.RemoveReference( "CNd_I" );
            }

            if ( refNewValue != null )
            {
                refNewValue.AddReference( "CNd_I" );
            }
        }

        #endregion

        #region Methods

		/// <summary>
		/// Update the node name
		/// </summary>
		protected virtual void UpdateName()
		{
			// A current value that is null or not a string gives an empty name. Example:
			// CurrentValue 42, an int, gives Name = "".
			if ( NameProperty != null )
				Name = (NameProperty.CurrentValue as string) ?? "";
			else
				Name = "";
		}

		/// <summary>
		/// Update the node icons
		/// </summary>
        protected virtual void UpdateIcons()
        {
            // Nothing changes when there is no composite or no icon set, so the previous icons
            // remain.
            if ( Composite != null )
            {
                if ( Composite.IconsSet != null )
	            {
	                Icon = Composite.IconsSet.SmallIcon;
                    IconOver = Composite.IconsSet.SmallIconOver;
	            }
            }
        }
        
        /// <summary>
        /// Dispose all unmanaged resources
        /// </summary>
        public override void Dispose()
        {
            // Clearing CompositeModel runs the teardown in HandleCompositeModelChanged, which
            // nulls Composite and, through HandleCompositeChanged, Indicators. The next two
            // assignments matter only when CompositeModel was already null. The base dispose runs
            // last.
            CompositeModel = null;
            Composite = null;
            Indicators = null;

            base.Dispose();
        }
        
        #endregion
    }
}
