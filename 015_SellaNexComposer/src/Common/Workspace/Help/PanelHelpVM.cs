/*
 * Keeps a help area's visibility in step with the HelpSettings stored in a panel's settings.
 * Assigning Panel subscribes to the panel's SettingsChanged and binds Settings to its
 * HelpSettings, creating them from the current IsVisible when they are absent. Binding Settings
 * subscribes to their IsVisibleChanged and copies their visibility into IsVisible. Setting
 * IsVisible writes back into the bound settings, so visibility flows both ways. Each property runs
 * the same sequence: validate, store, handle, notify, raise.
 */
using SellaNex.MVVM.ViewModel;
using SellaNex.Composer.Common.Workspace.Panels;
using SellaNex.Composer.Common.Workspace.Settings;


namespace SellaNex.Composer.Common.Workspace.Help
{
	public class PanelHelpVM : IFWViewModel
	{

		#region Panel

		#region Panel
		protected IPanel		m_refPanel;
		public IPanel		Panel
		{ 
			get { return m_refPanel; }
			set
			{
				IPanel		oldval	= m_refPanel;
				
				// Validation rejects the same reference, so reassigning the current panel does
				// nothing and cannot subscribe twice.
				if ( ValidatePanelChange( oldval, value ) )
				{
					m_refPanel	= value;

					// Handling runs before notification, so listeners of Panel already see
					// Settings and IsVisible rebound to the new panel.
					HandlePanelChanged( oldval, m_refPanel );
					NotifyPropertyChanged( "Panel" );
					RaisePanelChanged( oldval, m_refPanel );
				}
			}
		} 
	
		public event IFWPropertyChangedEventHandler<IPanel> PanelChanged = null;
		protected void RaisePanelChanged( IPanel refOldValue, IPanel refNewValue )
		{
			if ( PanelChanged != null )	PanelChanged( this, new IFWPropertyChangedEventArgs<IPanel>( refOldValue, refNewValue ) );
		}
		#endregion 	// Panel

		#region Panel events handlings

		protected virtual bool ValidatePanelChange( IPanel refOldValue, IPanel refRequestedValue )
		{
			return ( refOldValue != refRequestedValue );
		}

		#endregion //Panel events handlings

		#region Panel Handling

		protected virtual void HandlePanelChanged( IPanel refOldValue, IPanel refNewValue )
		{
			if ( refOldValue != null )
				refOldValue.SettingsChanged -= OnPanelSettingsChanged;


			if ( refNewValue != null )
			{
				// A panel without help settings gets new ones carrying this view model's current
				// visibility. During construction that is false, the default of the bool field.
				if ( refNewValue.Settings.HelpSettings == null )
					refNewValue.Settings.HelpSettings = new HelpSettings() { IsVisible = IsVisible };
			
				Settings = refNewValue.Settings.HelpSettings;

				refNewValue.SettingsChanged += OnPanelSettingsChanged;
			}
		}
		
		#endregion // Panel Handling

		#endregion // Panel


		#region Settings

		#region Data

		protected HelpSettings			m_refSettings;
		public HelpSettings		Settings
		{ 
			get { return m_refSettings; }
			// Only this class and subclasses assign it directly; other code changes it by changing
			// the panel or the panel's settings.
			protected set
			{
				HelpSettings		oldval	= m_refSettings;
				
				if ( ValidateSettingsChange( oldval, value ) )
				{
					m_refSettings	= value;

					HandleSettingsChanged( oldval, m_refSettings );
					NotifyPropertyChanged( "Settings" );
					RaiseSettingsChanged( oldval, m_refSettings );
				}
			}
		} 
	
		public event IFWPropertyChangedEventHandler<HelpSettings> SettingsChanged = null;
		protected void RaiseSettingsChanged( HelpSettings refOldValue, HelpSettings refNewValue )
		{
			if ( SettingsChanged != null )	SettingsChanged( this, new IFWPropertyChangedEventArgs<HelpSettings>( refOldValue, refNewValue ) );
		}

		#endregion

		#region Events Handling

		protected virtual bool ValidateSettingsChange( HelpSettings refOldValue, HelpSettings refRequestedValue )
		{
			return ( refOldValue != refRequestedValue );
		}

		#endregion

		#region Handling

		protected virtual void HandleSettingsChanged( HelpSettings refOldValue, HelpSettings refNewValue )
		{
			if ( refOldValue != null )
				refOldValue.IsVisibleChanged -= OnSettingsIsVisibleChanged;

			if ( refNewValue != null )
			{
				// The stored settings win here: IsVisible takes their value instead of pushing its
				// own.
				IsVisible = refNewValue.IsVisible;

				refNewValue.IsVisibleChanged += OnSettingsIsVisibleChanged;
			}
		}

		#endregion

		#endregion // Settings

		#region IsVisible

		#region Data
		protected bool			m_refIsVisible;
		public bool		IsVisible
		{ 
			get { return m_refIsVisible; }
			set
			{
				bool		oldval	= m_refIsVisible;
				
				// The equality check ends the round trip. If writing Settings.IsVisible raises
				// IsVisibleChanged, OnSettingsIsVisibleChanged sets the same value back, which is
				// rejected here.
				if ( ValidateIsVisibleChange( oldval, value ) )
				{
					m_refIsVisible	= value;

					HandleIsVisibleChanged( oldval, m_refIsVisible );
					NotifyPropertyChanged( "IsVisible" );
					RaiseIsVisibleChanged( oldval, m_refIsVisible );
				}
			}
		} 
	
		public event IFWPropertyChangedEventHandler<bool> IsVisibleChanged = null;
		protected void RaiseIsVisibleChanged( bool refOldValue, bool refNewValue )
		{
			if ( IsVisibleChanged != null )	IsVisibleChanged( this, new IFWPropertyChangedEventArgs<bool>( refOldValue, refNewValue ) );
		}

		#endregion

		#region Events Handling

		protected virtual bool ValidateIsVisibleChange( bool refOldValue, bool refRequestedValue )
		{
			return ( refOldValue != refRequestedValue );
		}

		#endregion

		#region Handling
		protected virtual void HandleIsVisibleChanged( bool refOldValue, bool refNewValue )
		{
			if ( Settings != null )
				Settings.IsVisible = refNewValue;
		}

		#endregion

		#endregion // IsVisible

		
		#region Constructors

		/// <summary>
		/// With a null panel, Settings stays null and IsVisible stays false, so later IsVisible
		/// changes are kept only locally.
		/// </summary>
		public PanelHelpVM( IPanel panel )
		{
			Panel = panel;
		}

		#endregion // Constructors

		#region Disposing

		public override void Dispose()
		{
			// Settings is cleared first to detach its IsVisibleChanged handler, because clearing
			// Panel afterwards detaches SettingsChanged but never touches Settings.
			Settings = null;
			Panel = null;
			
			base.Dispose();
		}
		#endregion // Disposing

		
		#region Events Handlers

		/// <summary>
		/// Runs when the panel replaces its whole PanelSettings object. A null new value keeps the
		/// help settings that are already bound.
		/// </summary>
		private void OnPanelSettingsChanged(object sender, IFWPropertyChangedEventArgs<PanelSettings> args)
		{
			if ( args.NewValue != null )
			{
				if ( args.NewValue.HelpSettings == null )
					args.NewValue.HelpSettings = new HelpSettings() { IsVisible = IsVisible };

				Settings = args.NewValue.HelpSettings;
			}
		}

		protected virtual void OnSettingsIsVisibleChanged( object sender, IFWPropertyChangedEventArgs<bool> args )
		{
            IsVisible = args.NewValue;
		}


		#endregion // Events Handlers
	}
}
