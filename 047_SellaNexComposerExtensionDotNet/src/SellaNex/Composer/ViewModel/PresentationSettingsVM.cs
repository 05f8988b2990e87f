/*
 * A MEF-exported panel that edits presentation-wide settings: name, size, platform, startup space,
 * loading indicator, keyboard language, keyboard navigation, remote control and visual style. Load
 * resolves the presentation service, registers a "Project settings" menu entry bound to
 * ShowProjectSettings, and pulls the current model values through UpdateProjectsInfos, which runs
 * again whenever the panel becomes visible. Most edits stay in this view model's fields until
 * SubmitCommand sends them in one undo-recorded ChangePresentationSettings call. Keyboard language
 * and keyboard navigation are the exceptions: they are written into the presentation model as soon
 * as they change, and choosing a style injects and applies it at once. The
 * m_bIgnoreSelectedStyleChanges flag is shared between SetCurrentSelectedStyle and
 * HandleSlectedStyleChanged, so that syncing the selection from the model does not re-apply the
 * style.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.ComponentModel.Composition;
using SellaNex.Composer.Contracts.Services;
using SellaNex.Composer.Extensibility.Attributes;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.Attributes;
using System.Windows.Input;
using System.Collections.ObjectModel;
using SellaNex.Composer.Common.Workspace.Settings;
using SellaNex.Composer.Common;
using SellaNex.Composer.Extensibility.Helpers;
using SellaNex.Presentation.Model;
using System.Threading.Tasks;
using System.Threading;
using System.IO;
using System.Xml.Linq;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Common.Interfaces;
using SellaNex.Presentation.Model.Style;
using SellaNex.Presentation.Model.Properties;
using SellaNex.Composer.Common.Dialogs;
using System.Windows;
using System.Windows.Threading;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Composer.Common.Workspace.Panels;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.Presentation.Model.Services;
using SellaNex.Presentation.Model.Resources;
using SellaNex.Common;
using SellaNex.Attributes;
using SellaNex.Events;
using SellaNex.SystemCore;
using SellaNex.Presentation.Common.Helpers;
using SellaNex.Presentation.Common.Services.Dialogs;
using SellaNex.Presentation.Model.Templates;


namespace SellaNex.Composer.ViewModel
{
	/// <summary>
	/// The Export attribute lets MEF composition discover this class as an IPanel, and the two
	/// AssociatedPerspective attributes tie it to the ".NET" and "HTML" perspectives.
	/// </summary>
	[AssociatedPerspective(Perspective = ".NET")]
	[AssociatedPerspective(Perspective = "HTML")]
	[Export(typeof(IPanel))]
	public class PresentationSettingsVM : AbstractPanel
	{
		/// <summary>
		/// Label of the extra entry appended last to AvailableStyles. HandleSlectedStyleChanged
		/// compares the selected style's name against it, case-insensitively under the current
		/// culture, and opens the style dialog instead of applying a style when they match. Because
		/// it is a public writable field, changing it changes both the label added on the next
		/// refresh and the match.
		/// </summary>
		public string CUSTOM_STYLE_TEXT = "Create my Style";

		/// <summary>
		/// While true, HandleSlectedStyleChanged neither injects nor applies a style and opens no
		/// dialog; it still updates CanBeEdited. SetCurrentSelectedStyle sets it only for the span
		/// of its own selection update.
		/// </summary>
		bool m_bIgnoreSelectedStyleChanges = false;
		/// <summary>
		/// Resolved in UpdateProjectsInfos only when the locator has the service registered. If it
		/// stays null, PopulateAvailableStyles adds nothing and the list holds only the
		/// custom-style entry.
		/// </summary>
		IExperienceStylesService m_refExperienceStylesService = null;
		
		/// <summary>
		/// Backing delegate for PresentationNameChanged; the event's add and remove accessors swap
		/// it without a lock.
		/// </summary>
		private IFWPropertyChangedEventHandler<string> PresentationNameChangedEvent = null;
		protected string m_refPresentationName = "";
		
		private IFWPropertyChangedEventHandler<int> PresentationWidthChangedEvent = null;
		protected int m_refPresentationWidth = 0;
		
		private IFWPropertyChangedEventHandler<int> PresentationHeightChangedEvent = null;
		protected int m_refPresentationHeight = 0;
		
		private IFWPropertyChangedEventHandler<Platform> PresentationPlatformChangedEvent = null;
		/// <summary>
		/// Stays at Platform.all until UpdateProjectsInfos copies the model's platform in.
		/// </summary>
		protected Platform m_refPresentationPlatform = Platform.all;

		public override string Name { get { return "Project settings"; } }

		private IPresentationService refPresentationService = null;

		/// <summary>
		/// Chosen in UpdateProjectsInfos, falling back to the first space when the service reports
		/// none; it is sent on submit.
		/// </summary>
		private SpaceModel _StartupSpace;
		/// <summary>
		/// Starts as an empty collection and is replaced on each refresh by whatever
		/// PresentationModel.Spaces returns.
		/// </summary>
		private IFWObservableCollection<SpaceModel> m_refListSpaces = new IFWObservableCollection<SpaceModel>();

		protected DesignLoadingIndicatorDefinition m_refLoadingIndicatorStyle = null;
		/// <summary>
		/// Null until the first UpdateProjectsInfos fills it from the local presentation
		/// definition.
		/// </summary>
		protected List<DesignLoadingIndicatorDefinition> m_refLoadingIndicatorStyles;		
		
		private IFWPropertyChangedEventHandler<IFWKeyboardLanguage> KeyboardLanguageChangedEvent = null;
		/// <summary>
		/// Defaults to USInternational. Because the KeyboardLanguage setter ignores same-value
		/// writes, loading a model whose language is USInternational raises no events and writes
		/// nothing back.
		/// </summary>
		protected IFWKeyboardLanguage m_refKeyboardLanguage = IFWKeyboardLanguage.USInternational;

		private IFWPropertyChangedEventHandler<IFWObservableCollection<IFWKeyboardLanguage>> AvailableKeyboardLanguagesChangedEvent = null;
		/// <summary>
		/// Null until the first UpdateProjectsInfos builds it; after that the list is not rebuilt.
		/// </summary>
		protected IFWObservableCollection<IFWKeyboardLanguage> m_refAvailableKeyboardLanguages;

		protected bool m_refAllowRemoteControl = false;

		[IFWShowHeader(true)]
		[IFWEditable(true)]
		[Browsable(true)]
		[IFWViewModelInterfaceProperty]
		public virtual string PresentationName
		{
			get
			{
				return m_refPresentationName;
			}
			// There is no equality check, so every assignment, including a refresh with the same
			// value, raises both PropertyChanged and PresentationNameChanged. The name reaches the
			// model only through ExecuteSubmitCommand.
			set
			{
				string oldValue = m_refPresentationName;
				m_refPresentationName = value;
				NotifyPropertyChanged("PresentationName");
				RaisePresentationNameChanged(oldValue, m_refPresentationName);
			}
		}

		/// <summary>
		/// Lock-free subscription: read the current delegate, build the combined one, and let
		/// CompareExchange store it only if the field still holds what was read. Otherwise another
		/// thread changed it in between, so the loop retries and no concurrent subscription is
		/// lost. Every custom event in this class uses the same pattern.
		/// </summary>
		public event IFWPropertyChangedEventHandler<string> PresentationNameChanged
		{
			add
			{
				IFWPropertyChangedEventHandler<string> oldValue;
				IFWPropertyChangedEventHandler<string> newValue;
				do
				{
					oldValue = PresentationNameChangedEvent;
					newValue = (IFWPropertyChangedEventHandler<string>)System.Delegate.Combine(oldValue, value);
				}
				while (System.Threading.Interlocked.CompareExchange(ref PresentationNameChangedEvent, newValue, oldValue) != (object)oldValue);
			}
			// Same retry loop as add, using Delegate.Remove. Removing a handler that was never
			// added leaves the delegate as it was.
			remove
			{
				IFWPropertyChangedEventHandler<string> oldValue;
				IFWPropertyChangedEventHandler<string> newValue;
				do
				{
					oldValue = PresentationNameChangedEvent;
					newValue = (IFWPropertyChangedEventHandler<string>)System.Delegate.Remove(oldValue, value);
				}
				while (System.Threading.Interlocked.CompareExchange(ref PresentationNameChangedEvent, newValue, oldValue) != (object)oldValue);
			}
		}
		

		/// <summary>
		/// Passes the old and new values to subscribers in an IFWPropertyChangedEventArgs. It does
		/// nothing when no handler is attached.
		/// </summary>
		protected void RaisePresentationNameChanged(string refOldValue, string refNewValue)
		{
			if (PresentationNameChangedEvent != null)
				PresentationNameChangedEvent(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
		}

		[IFWShowHeader(true)]
		[IFWEditable(true)]
		[Browsable(true)]
		[IFWViewModelInterfaceProperty]
		public virtual int PresentationWidth
		{
			get
			{
				return m_refPresentationWidth;
			}
			// Like PresentationName, this setter has no equality check, so refreshes and submits
			// always notify. ExecuteSubmitCommand can overwrite the value from the selected
			// project target before sending it.
			set
			{
				int oldValue = m_refPresentationWidth;
				m_refPresentationWidth = value;
				NotifyPropertyChanged("PresentationWidth");
				RaisePresentationWidthChanged(oldValue, m_refPresentationWidth);
			}
		}

		public event IFWPropertyChangedEventHandler<int> PresentationWidthChanged
		{
			add
			{
				IFWPropertyChangedEventHandler<int> oldValue;
				IFWPropertyChangedEventHandler<int> newValue;
				do
				{
					oldValue = PresentationWidthChangedEvent;
					newValue = (IFWPropertyChangedEventHandler<int>)System.Delegate.Combine(oldValue, value);
				}
				while (System.Threading.Interlocked.CompareExchange(ref PresentationWidthChangedEvent, newValue, oldValue) != (object)oldValue);
			}
			remove
			{
				IFWPropertyChangedEventHandler<int> oldValue;
				IFWPropertyChangedEventHandler<int> newValue;
				do
				{
					oldValue = PresentationWidthChangedEvent;
					newValue = (IFWPropertyChangedEventHandler<int>)System.Delegate.Remove(oldValue, value);
				}
				while (System.Threading.Interlocked.CompareExchange(ref PresentationWidthChangedEvent, newValue, oldValue) != (object)oldValue);
			}
		}
		protected void RaisePresentationWidthChanged(int refOldValue, int refNewValue)
		{
			if (PresentationWidthChangedEvent != null)
				PresentationWidthChangedEvent(this, new IFWPropertyChangedEventArgs<int>(refOldValue, refNewValue));
		}

		[IFWShowHeader(true)]
		[IFWEditable(true)]
		[Browsable(true)]
		[IFWViewModelInterfaceProperty]
		public virtual int PresentationHeight
		{
			get
			{
				return m_refPresentationHeight;
			}
			// Same unconditional notify as PresentationWidth; it is overwritten from the project
			// target on submit when one is selected.
			set
			{
				int oldValue = m_refPresentationHeight;
				m_refPresentationHeight = value;
				NotifyPropertyChanged("PresentationHeight");
				RaisePresentationHeightChanged(oldValue, m_refPresentationHeight);
			}
		}

		public event IFWPropertyChangedEventHandler<int> PresentationHeightChanged
		{
			add
			{
				IFWPropertyChangedEventHandler<int> oldValue;
				IFWPropertyChangedEventHandler<int> newValue;
				do
				{
					oldValue = PresentationHeightChangedEvent;
					newValue = (IFWPropertyChangedEventHandler<int>)System.Delegate.Combine(oldValue, value);
				}
				while (System.Threading.Interlocked.CompareExchange(ref PresentationHeightChangedEvent, newValue, oldValue) != (object)oldValue);
			}
			remove
			{
				IFWPropertyChangedEventHandler<int> oldValue;
				IFWPropertyChangedEventHandler<int> newValue;
				do
				{
					oldValue = PresentationHeightChangedEvent;
					newValue = (IFWPropertyChangedEventHandler<int>)System.Delegate.Remove(oldValue, value);
				}
				while (System.Threading.Interlocked.CompareExchange(ref PresentationHeightChangedEvent, newValue, oldValue) != (object)oldValue);
			}
		}
		protected void RaisePresentationHeightChanged(int refOldValue, int refNewValue)
		{
			if (PresentationHeightChangedEvent != null)
				PresentationHeightChangedEvent(this, new IFWPropertyChangedEventArgs<int>(refOldValue, refNewValue));
		}

		[IFWShowHeader(true)]
		[IFWEditable(true)]
		[Browsable(true)]
		[IFWViewModelInterfaceProperty]
		public virtual Platform PresentationPlatform
		{
			get
			{
				return m_refPresentationPlatform;
			}
			// Unconditional notify. The value reaches the model only as an argument of
			// ChangePresentationSettings.
			set
			{
				Platform oldValue = m_refPresentationPlatform;
				m_refPresentationPlatform = value;
				NotifyPropertyChanged("PresentationPlatform");
				RaisePresentationPlatformChanged(oldValue, m_refPresentationPlatform);
			}
		}

		public event IFWPropertyChangedEventHandler<Platform> PresentationPlatformChanged
		{
			add
			{
				IFWPropertyChangedEventHandler<Platform> oldValue;
				IFWPropertyChangedEventHandler<Platform> newValue;
				do
				{
					oldValue = PresentationPlatformChangedEvent;
					newValue = (IFWPropertyChangedEventHandler<Platform>)System.Delegate.Combine(oldValue, value);
				}
				while (System.Threading.Interlocked.CompareExchange(ref PresentationPlatformChangedEvent, newValue, oldValue) != (object)oldValue);
			}
			remove
			{
				IFWPropertyChangedEventHandler<Platform> oldValue;
				IFWPropertyChangedEventHandler<Platform> newValue;
				do
				{
					oldValue = PresentationPlatformChangedEvent;
					newValue = (IFWPropertyChangedEventHandler<Platform>)System.Delegate.Remove(oldValue, value);
				}
				while (System.Threading.Interlocked.CompareExchange(ref PresentationPlatformChangedEvent, newValue, oldValue) != (object)oldValue);
			}
		}
		protected void RaisePresentationPlatformChanged(Platform refOldValue, Platform refNewValue)
		{
			if (PresentationPlatformChangedEvent != null)
				PresentationPlatformChangedEvent(this, new IFWPropertyChangedEventArgs<Platform>(refOldValue, refNewValue));
		}

		
		/// <summary>
		/// Set in Load from the service locator. ExecuteSubmitCommand and the style-application
		/// path use it without a null check, so they rely on Load having run first.
		/// </summary>
		public IPresentationService PresentationService
		{
			get { return refPresentationService;}
			set { refPresentationService = value; }
		}
		
		public SpaceModel StartupSpace 
		{ 
			get { return _StartupSpace; }
			// Always raises PropertyChanged, even when the same space is assigned again.
			set
			{
				_StartupSpace = value;
				NotifyPropertyChanged("StartupSpace");
			}
		}

		/// <summary>
		/// Notifies on every assignment; UpdateProjectsInfos reassigns it on each refresh.
		/// </summary>
		public IFWObservableCollection<SpaceModel> ListSpaces
		{
			get { return m_refListSpaces; }
			set
			{
				m_refListSpaces = value;
				NotifyPropertyChanged("ListSpaces");
			}
		}

		/// <summary>
		/// Compared by reference. UpdateProjectsInfos selects the definition whose Name equals the
		/// runtime service's current style, and ExecuteSubmitCommand writes the chosen name back to
		/// that service.
		/// </summary>
		public DesignLoadingIndicatorDefinition LoadingIndicatorStyle
		{
			get { return m_refLoadingIndicatorStyle;  }
			set
			{
				if (m_refLoadingIndicatorStyle != value)
				{
					m_refLoadingIndicatorStyle = value;					
					NotifyPropertyChanged("LoadingIndicatorStyle");
				}	
			}
		}

		/// <summary>
		/// The setter is private; only UpdateProjectsInfos replaces the list, which it takes from
		/// the presentation definition.
		/// </summary>
		public List<DesignLoadingIndicatorDefinition> LoadingIndicatorStyles
		{
			get { return m_refLoadingIndicatorStyles; }
			private set
			{
				if (m_refLoadingIndicatorStyles != value)
				{
					m_refLoadingIndicatorStyles = value;
					NotifyPropertyChanged("LoadingIndicatorStyles");
				}
			}
		}
		
		[IFWComposer(DisplayedName = " ", Description = "Indicates the current keyboard language", Category = " ", IsBrowsable = false)]
		[IFWViewModelInterfaceProperty]
		public IFWKeyboardLanguage KeyboardLanguage
		{
			get
			{
				return m_refKeyboardLanguage;
			}
			// The order of steps is: validate, which rejects an equal value; store the field; push
			// the value into the presentation model; then raise PropertyChanged; then raise the
			// typed event. Listeners therefore see the model already updated.
			set
			{
				IFWKeyboardLanguage oldValue = m_refKeyboardLanguage;
				if (ValidateKeyboardLanguageChange(oldValue, value))
				{
					m_refKeyboardLanguage = value;
					HandleKeyboardLanguageChanged(oldValue, m_refKeyboardLanguage);
					NotifyPropertyChanged("KeyboardLanguage");
					RaiseKeyboardLanguageChanged(oldValue, m_refKeyboardLanguage);
				}
			}
		}

		public event IFWPropertyChangedEventHandler<IFWKeyboardLanguage> KeyboardLanguageChanged
		{
			add
			{
				IFWPropertyChangedEventHandler<IFWKeyboardLanguage> oldValue;
				IFWPropertyChangedEventHandler<IFWKeyboardLanguage> newValue;
				do
				{
					oldValue = KeyboardLanguageChangedEvent;
					newValue = (IFWPropertyChangedEventHandler<IFWKeyboardLanguage>)System.Delegate.Combine(oldValue, value);
				}
				while (System.Threading.Interlocked.CompareExchange(ref KeyboardLanguageChangedEvent, newValue, oldValue) != (object)oldValue);
			}
			remove
			{
				IFWPropertyChangedEventHandler<IFWKeyboardLanguage> oldValue;
				IFWPropertyChangedEventHandler<IFWKeyboardLanguage> newValue;
				do
				{
					oldValue = KeyboardLanguageChangedEvent;
					newValue = (IFWPropertyChangedEventHandler<IFWKeyboardLanguage>)System.Delegate.Remove(oldValue, value);
				}
				while (System.Threading.Interlocked.CompareExchange(ref KeyboardLanguageChangedEvent, newValue, oldValue) != (object)oldValue);
			}
		}
		protected void RaiseKeyboardLanguageChanged(IFWKeyboardLanguage refOldValue, IFWKeyboardLanguage refNewValue)
		{
			if (KeyboardLanguageChangedEvent != null)
				KeyboardLanguageChangedEvent(this, new IFWPropertyChangedEventArgs<IFWKeyboardLanguage>(refOldValue, refNewValue));
		}

		/// <summary>
		/// Returns false only when the requested language equals the current one. Being virtual, it
		/// lets a subclass veto other changes.
		/// </summary>
		protected virtual bool ValidateKeyboardLanguageChange(IFWKeyboardLanguage refOldValue, IFWKeyboardLanguage refRequestedValue)
		{
			return !(refOldValue == refRequestedValue);
		}

		/// <summary>
		/// Writes the language straight into the presentation model, unlike size or name, which
		/// wait for submit. When no service is set, only the view model changes.
		/// </summary>
		protected virtual void HandleKeyboardLanguageChanged(IFWKeyboardLanguage refOldValue, IFWKeyboardLanguage refNewValue)
		{
			if (this.PresentationService != null)
			{
				this.PresentationService.PresentationModel.KeyboardLanguage = refNewValue;
			}
		}

		[IFWComposer(DisplayedName = " ", Description = "Indicates the available keyboard languages", Category = " ", IsBrowsable = false)]
		[IFWViewModelInterfaceProperty]
		public IFWObservableCollection<IFWKeyboardLanguage> AvailableKeyboardLanguages
		{
			get
			{
				return m_refAvailableKeyboardLanguages;
			}
			// Collections are compared by reference, so assigning a different collection with the
			// same contents still passes validation and notifies.
			set
			{
				IFWObservableCollection<IFWKeyboardLanguage> oldValue = m_refAvailableKeyboardLanguages;
				if (ValidateAvailableKeyboardLanguagesChange(oldValue, value))
				{
					m_refAvailableKeyboardLanguages = value;
					HandleAvailableKeyboardLanguagesChanged(oldValue, m_refAvailableKeyboardLanguages);
					NotifyPropertyChanged("AvailableKeyboardLanguages");
					RaiseAvailableKeyboardLanguagesChanged(oldValue, m_refAvailableKeyboardLanguages);
				}
			}
		}

		public event IFWPropertyChangedEventHandler<IFWObservableCollection<IFWKeyboardLanguage>> AvailableKeyboardLanguagesChanged
		{
			add
			{
				IFWPropertyChangedEventHandler<IFWObservableCollection<IFWKeyboardLanguage>> oldValue;
				IFWPropertyChangedEventHandler<IFWObservableCollection<IFWKeyboardLanguage>> newValue;
				do
				{
					oldValue = AvailableKeyboardLanguagesChangedEvent;
					newValue = (IFWPropertyChangedEventHandler<IFWObservableCollection<IFWKeyboardLanguage>>)System.Delegate.Combine(oldValue, value);
				}
				while (System.Threading.Interlocked.CompareExchange(ref AvailableKeyboardLanguagesChangedEvent, newValue, oldValue) != (object)oldValue);
			}
			remove
			{
				IFWPropertyChangedEventHandler<IFWObservableCollection<IFWKeyboardLanguage>> oldValue;
				IFWPropertyChangedEventHandler<IFWObservableCollection<IFWKeyboardLanguage>> newValue;
				do
				{
					oldValue = AvailableKeyboardLanguagesChangedEvent;
					newValue = (IFWPropertyChangedEventHandler<IFWObservableCollection<IFWKeyboardLanguage>>)System.Delegate.Remove(oldValue, value);
				}
				while (System.Threading.Interlocked.CompareExchange(ref AvailableKeyboardLanguagesChangedEvent, newValue, oldValue) != (object)oldValue);
			}
		}
		protected void RaiseAvailableKeyboardLanguagesChanged(IFWObservableCollection<IFWKeyboardLanguage> refOldValue, IFWObservableCollection<IFWKeyboardLanguage> refNewValue)
		{
			if (AvailableKeyboardLanguagesChangedEvent != null)
				AvailableKeyboardLanguagesChangedEvent(this, new IFWPropertyChangedEventArgs<IFWObservableCollection<IFWKeyboardLanguage>>(refOldValue, refNewValue));
		}

		protected virtual bool ValidateAvailableKeyboardLanguagesChange(IFWObservableCollection<IFWKeyboardLanguage> refOldValue, IFWObservableCollection<IFWKeyboardLanguage> refRequestedValue)
		{
			return !(refOldValue == refRequestedValue);
		}

		/// <summary>
		/// No-op hook called between storing the new collection and notifying; a subclass can
		/// override it to react.
		/// </summary>
		protected virtual void HandleAvailableKeyboardLanguagesChanged(IFWObservableCollection<IFWKeyboardLanguage> refOldValue, IFWObservableCollection<IFWKeyboardLanguage> refNewValue)
		{
		}

		public bool AllowRemoteControl
		{
			get
			{
				return m_refAllowRemoteControl;
			}
			// Only a real change notifies. The value is copied from the model on refresh and sent
			// with ChangePresentationSettings on submit.
			set
			{
				if (m_refAllowRemoteControl != value)
				{
					m_refAllowRemoteControl = value;
					NotifyPropertyChanged("AllowRemoteControl");
				}
			}
		}

		/// <summary>
		/// Created once in UpdateProjectsInfos with nothing selected. ExecuteSubmitCommand uses its
		/// SelectedPresentationType, when there is one, to override width, height and platform.
		/// </summary>
		private ProjectTargetsVM m_refProjectTargets;
		public ProjectTargetsVM ProjectTargets {
			get { return m_refProjectTargets; }
			private set { m_refProjectTargets = value; }
		}

		/// <summary>
		/// Cleared and rebuilt on every UpdateProjectsInfos: first the service's styles, then the
		/// custom-style entry last.
		/// </summary>
		protected ObservableCollection<ExperienceStyleModel> m_refAvailableStyles = new ObservableCollection<ExperienceStyleModel>();
		public virtual ObservableCollection<ExperienceStyleModel> AvailableStyles
		{
			get
			{
				return m_refAvailableStyles;
			}
			set
			{
				ObservableCollection<ExperienceStyleModel> oldValue = m_refAvailableStyles;
				if (oldValue != value)
				{
					m_refAvailableStyles = value;
					NotifyPropertyChanged("AvailableStyles");
				}
			}
		}

		protected ExperienceStyleModel m_refSelectedStyle;
		public virtual ExperienceStyleModel SelectedStyle
		{
			get
			{	
				return m_refSelectedStyle;
			}
			// Compared by reference. HandleSlectedStyleChanged runs before PropertyChanged, so the
			// style is already applied, or its dialog already opened, when bindings learn of the
			// new selection.
			set
			{
				ExperienceStyleModel oldValue = m_refSelectedStyle;
				if (oldValue != value)
				{
					m_refSelectedStyle = value;
					HandleSlectedStyleChanged(oldValue, m_refSelectedStyle); 
					NotifyPropertyChanged("SelectedStyle");
				}
			}
		}

		/// <summary>
		/// When changes are not ignored and the new style has a non-empty name, undo recording is
		/// switched off around the work. A name equal to CUSTOM_STYLE_TEXT opens a fresh
		/// StyleWindowVM through the StyleWindowDialog setter; any other style is injected and then
		/// applied, possibly later on the UI thread. Undo is switched back on as soon as that call
		/// returns, which is before a delayed apply runs. That is why the background path disables
		/// undo again around its own Apply.
		/// </summary>
		private void HandleSlectedStyleChanged(ExperienceStyleModel refOldValue, ExperienceStyleModel refNewValue)
		{
			if (!m_bIgnoreSelectedStyleChanges && refNewValue != null && !string.IsNullOrEmpty(refNewValue.Name))
			{
				//if selected style is actualy highlighed style, canceling this for undo/redo stack 
				//otherwise we will have in stack apply(hi-light)->apply(actual selected but not injected) -> cancel(hi-light)
				//but in cancel actual selected style will not be deactivated
				UndoHelper.DisableUndoManager(ServicesLocator);
				if (refNewValue.Name.Equals(CUSTOM_STYLE_TEXT, StringComparison.CurrentCultureIgnoreCase))
				{
					StyleWindowDialog = new StyleWindowVM(ServicesLocator, this, string.Empty);
				}
				else
				{
					// InjectStyle returns the resources it added. These may still be copying,
					// which is why the apply step goes through WaitCopyingResourcesAndApplyStyle.
					List<ResourceModel> listInjectedResources = refNewValue.InjectStyle();
					WaitCopyingResourcesAndApplyStyle(refNewValue, listInjectedResources);
				}
				UndoHelper.EnableUndoManager(ServicesLocator);
			}
			// Runs even when changes are ignored or the style is null. CanBeEdited ends up true
			// only for a non-null style whose IsCustom is set.
			CanBeEdited = false;
			if (refNewValue != null && refNewValue.IsCustom)
			{
				CanBeEdited = true;
			}
		}

		/// <summary>
		/// Looks up the library definition of each injected resource and skips models with no
		/// definition. When every definition found is Available, or the list is null or empty, the
		/// style is applied at once. Otherwise a background task polls every 100 ms until all of
		/// the collected definitions report Available, then applies the style on the UI thread at
		/// Send priority. For example, with three injected resources of which one is not yet
		/// Available, the task sleeps in 100 ms steps until that one changes, then applies.
		/// </summary>
		private void WaitCopyingResourcesAndApplyStyle(ExperienceStyleModel style, List<ResourceModel> injectedResources)
		{
			bool mustWait = false;
			IResourcesLibraryService resourceLibraryService = ServicesLocator.Resolve<IResourcesLibraryService>();

			List<DesignResourceDefinition> designResources = new List<DesignResourceDefinition>();
			if (injectedResources != null)
			{
				foreach (ResourceModel resourceModel in injectedResources)
				{
					DesignResourceDefinition designResourceDefinition = resourceLibraryService.GetResourceByModel(resourceModel);
					if (designResourceDefinition != null)
					{
						designResources.Add(designResourceDefinition);
						if (designResourceDefinition.Status != ResourceDefinitionStatus.Available)
							mustWait = true;
					}
				}
			}

			if (mustWait)
			{
				Task.Factory.StartNew(() => 
					{ 
						bool mustWaitNextStatus = true;
						// The poll has no upper bound; it ends only once every collected
						// definition reports Available.
						while(mustWaitNextStatus)
						{
							if (designResources.Any(definition => definition.Status != ResourceDefinitionStatus.Available))
							{
								Thread.Sleep(100);
							}
							else
							{
								mustWaitNextStatus = false;
							}
						}
						// Apply touches the presentation model, so it is marshalled back to the UI
						// thread, with undo disabled again because the caller re-enabled it long
						// before.
						this.InvokeOnUIThread(() =>
						{
							UndoHelper.DisableUndoManager(ServicesLocator);
							style.Apply(PresentationService.PresentationModel);
							UndoHelper.EnableUndoManager(ServicesLocator);
						}, DispatcherPriority.Send);
					});
					
				// Returns before the style is applied, so the synchronous Apply below runs only
				// when nothing had to be waited for.
				return;
			}
			style.Apply(PresentationService.PresentationModel);
		}

		/// <summary>
		/// Set only by HandleSlectedStyleChanged, from the selected style's IsCustom flag; only a
		/// real change notifies.
		/// </summary>
		protected bool m_bCanBeEdited;
		public bool CanBeEdited
		{
			get
			{
				return m_bCanBeEdited;
			}
			set
			{
				bool oldValue = m_bCanBeEdited;

				if (oldValue != value)
				{
					m_bCanBeEdited = value;
					NotifyPropertyChanged("CanBeEdited");
				}
			}
		}

		protected StyleWindowVM m_refStyleWindowDialog;
		public StyleWindowVM StyleWindowDialog
		{
			get
			{
				return m_refStyleWindowDialog;
			}
			// Assigning a new dialog view model goes through HandleStyleWindowDialogChanged, which
			// detaches and disposes the previous one and shows the new one. Assigning null only
			// disposes the old one, which is how submit and cancel close it.
			set
			{
				StyleWindowVM oldValue = m_refStyleWindowDialog;
				if (ValidateStyleWindowDialogChange(oldValue, value))
				{
					m_refStyleWindowDialog = value;
					HandleStyleWindowDialogChanged(oldValue, m_refStyleWindowDialog);
					NotifyPropertyChanged("StyleWindowDialog");
					RaiseStyleWindowDialogChanged(oldValue, m_refStyleWindowDialog);
				}
			}
		}

		private IFWPropertyChangedEventHandler<StyleWindowVM> StyleWindowDialogChangedEvent = null;

		public event IFWPropertyChangedEventHandler<StyleWindowVM> StyleWindowDialogChanged
		{
			add
			{
				IFWPropertyChangedEventHandler<StyleWindowVM> oldValue;
				IFWPropertyChangedEventHandler<StyleWindowVM> newValue;
				do
				{
					oldValue = StyleWindowDialogChangedEvent;
					newValue = (IFWPropertyChangedEventHandler<StyleWindowVM>)System.Delegate.Combine(oldValue, value);
				}
				while (System.Threading.Interlocked.CompareExchange(ref StyleWindowDialogChangedEvent, newValue, oldValue) != (object)oldValue);
			}
			remove
			{
				IFWPropertyChangedEventHandler<StyleWindowVM> oldValue;
				IFWPropertyChangedEventHandler<StyleWindowVM> newValue;
				do
				{
					oldValue = StyleWindowDialogChangedEvent;
					newValue = (IFWPropertyChangedEventHandler<StyleWindowVM>)System.Delegate.Remove(oldValue, value);
				}
				while (System.Threading.Interlocked.CompareExchange(ref StyleWindowDialogChangedEvent, newValue, oldValue) != (object)oldValue);
			}
		}
		protected void RaiseStyleWindowDialogChanged(StyleWindowVM refOldValue, StyleWindowVM refNewValue)
		{
			if (StyleWindowDialogChangedEvent != null)
				StyleWindowDialogChangedEvent(this, new IFWPropertyChangedEventArgs<StyleWindowVM>(refOldValue, refNewValue));
		}

		protected virtual bool ValidateStyleWindowDialogChange(StyleWindowVM refOldValue, StyleWindowVM refRequestedValue)
		{
			return !(refOldValue == refRequestedValue);
		}

		/// <summary>
		/// Handlers are removed before Dispose so that the disposed view model keeps no reference
		/// back to this panel. The new dialog is subscribed before ShowDialog, so its cancel and
		/// submit events are already handled while it is shown.
		/// </summary>
		protected virtual void HandleStyleWindowDialogChanged(StyleWindowVM refOldValue, StyleWindowVM refNewValue)
		{
			if (refOldValue != null)
			{
				refOldValue.CancelEvent -= new EventHandler<IFWGenericEventArgs<object>>(OnStyleWindowCancelled);
				refOldValue.SubmitEvent -= new EventHandler<IFWGenericEventArgs<object>>(OnStyleInfosSubmitted);
				refOldValue.Dispose();
			}

			if (refNewValue != null)
			{
				refNewValue.CancelEvent += new EventHandler<IFWGenericEventArgs<object>>(OnStyleWindowCancelled);
				refNewValue.SubmitEvent += new EventHandler<IFWGenericEventArgs<object>>(OnStyleInfosSubmitted);
				
				ServicesLocator.Resolve<IDialogService>().ShowDialog(refNewValue, false, true);
			}
		}

		/// <summary>
		/// Defaults to true; refreshes copy the model's value over it.
		/// </summary>
		protected bool m_refNavigateWithKeyboardEnabled = true;
		
		private IFWPropertyChangedEventHandler<bool> NavigateWithKeyboardEnabledChangedEvent = null;
		
		[IFWShowHeader(true)]
		[IFWEditable(true)]
		[Browsable(true)]
		[IFWViewModelInterfaceProperty]
		public bool NavigateWithKeyboardEnabled
		{
			get
			{
				return m_refNavigateWithKeyboardEnabled;
			}
			set
			{
				bool oldValue = m_refNavigateWithKeyboardEnabled;
				if (ValidateNavigateWithKeyboardEnabledChange(oldValue, value))
				{
					m_refNavigateWithKeyboardEnabled = value;
					HandleNavigateWithKeyboardEnabledChanged(oldValue, m_refNavigateWithKeyboardEnabled);
					NotifyPropertyChanged("NavigateWithKeyboardEnabled");
					RaiseNavigateWithKeyboardEnabledChanged(oldValue, m_refNavigateWithKeyboardEnabled);
				}
			}
		}

		public event IFWPropertyChangedEventHandler<bool> NavigateWithKeyboardEnabledChanged
		{
			add
			{
				IFWPropertyChangedEventHandler<bool> oldValue;
				IFWPropertyChangedEventHandler<bool> newValue;
				do
				{
					oldValue = NavigateWithKeyboardEnabledChangedEvent;
					newValue = (IFWPropertyChangedEventHandler<bool>)System.Delegate.Combine(oldValue, value);
				}
				while (System.Threading.Interlocked.CompareExchange(ref NavigateWithKeyboardEnabledChangedEvent, newValue, oldValue) != (object)oldValue);
			}
			remove
			{
				IFWPropertyChangedEventHandler<bool> oldValue;
				IFWPropertyChangedEventHandler<bool> newValue;
				do
				{
					oldValue = NavigateWithKeyboardEnabledChangedEvent;
					newValue = (IFWPropertyChangedEventHandler<bool>)System.Delegate.Remove(oldValue, value);
				}
				while (System.Threading.Interlocked.CompareExchange(ref NavigateWithKeyboardEnabledChangedEvent, newValue, oldValue) != (object)oldValue);
			}
		}
		protected void RaiseNavigateWithKeyboardEnabledChanged(bool refOldValue, bool refNewValue)
		{
			if (NavigateWithKeyboardEnabledChangedEvent != null)
				NavigateWithKeyboardEnabledChangedEvent(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
		}

		protected virtual bool ValidateNavigateWithKeyboardEnabledChange(bool refOldValue, bool refRequestedValue)
		{
			return !(refOldValue == refRequestedValue);
		}

		/// <summary>
		/// Written into the presentation model immediately, like KeyboardLanguage, rather than
		/// waiting for submit.
		/// </summary>
		protected virtual void HandleNavigateWithKeyboardEnabledChanged(bool refOldValue, bool refNewValue)
		{
			if (this.PresentationService != null)
			{
				this.PresentationService.PresentationModel.NavigateWithKeyboardEnabled = refNewValue;
			}
		}
		
		/// <summary>
		/// Created in the constructor with a CanExecute check, and added to the main menu item in
		/// Load.
		/// </summary>
		protected IFWDelegateCommand m_refShowProjectSettings;
		
		private IFWPropertyChangedEventHandler<IFWDelegateCommand> ShowProjectSettingsChangedEvent = null;
		
		public IFWDelegateCommand ShowProjectSettings
		{
			get
			{
				return m_refShowProjectSettings;
			}
			set
			{
				IFWDelegateCommand oldValue = m_refShowProjectSettings;
				if (ValidateShowProjectSettingsChange(oldValue, value))
				{
					m_refShowProjectSettings = value;
					HandleShowProjectSettingsChanged(oldValue, m_refShowProjectSettings);
					NotifyPropertyChanged("ShowProjectSettings");
					RaiseShowProjectSettingsChanged(oldValue, m_refShowProjectSettings);
				}
			}
		}

		public event IFWPropertyChangedEventHandler<IFWDelegateCommand> ShowProjectSettingsChanged
		{
			add
			{
				IFWPropertyChangedEventHandler<IFWDelegateCommand> oldValue;
				IFWPropertyChangedEventHandler<IFWDelegateCommand> newValue;
				do
				{
					oldValue = ShowProjectSettingsChangedEvent;
					newValue = (IFWPropertyChangedEventHandler<IFWDelegateCommand>)System.Delegate.Combine(oldValue, value);
				}
				while (System.Threading.Interlocked.CompareExchange(ref ShowProjectSettingsChangedEvent, newValue, oldValue) != (object)oldValue);
			}
			remove
			{
				IFWPropertyChangedEventHandler<IFWDelegateCommand> oldValue;
				IFWPropertyChangedEventHandler<IFWDelegateCommand> newValue;
				do
				{
					oldValue = ShowProjectSettingsChangedEvent;
					newValue = (IFWPropertyChangedEventHandler<IFWDelegateCommand>)System.Delegate.Remove(oldValue, value);
				}
				while (System.Threading.Interlocked.CompareExchange(ref ShowProjectSettingsChangedEvent, newValue, oldValue) != (object)oldValue);
			}
		}
		protected void RaiseShowProjectSettingsChanged(IFWDelegateCommand refOldValue, IFWDelegateCommand refNewValue)
		{
			if (ShowProjectSettingsChangedEvent != null)
				ShowProjectSettingsChangedEvent(this, new IFWPropertyChangedEventArgs<IFWDelegateCommand>(refOldValue, refNewValue));
		}

		protected virtual bool ValidateShowProjectSettingsChange(IFWDelegateCommand refOldValue, IFWDelegateCommand refRequestedValue)
		{
			return !(refOldValue == refRequestedValue);
		}

		protected virtual void HandleShowProjectSettingsChanged(IFWDelegateCommand refOldValue, IFWDelegateCommand refNewValue)
		{
		}
		
		protected IFWDelegateCommand m_cmdEditCustomStyleCommand;
		/// <summary>
		/// Created lazily on first read and then reused.
		/// </summary>
		public virtual IFWDelegateCommand EditCustomStyleCommand
		{
			get
			{
				if (m_cmdEditCustomStyleCommand == null)
				{
					m_cmdEditCustomStyleCommand = new IFWDelegateCommand(ExecuteEditCustomStyleCommand);
				}
				return m_cmdEditCustomStyleCommand;
			}
		}
		
		/// <summary>
		/// Opens the style dialog seeded with the selected style's name, or an empty string when
		/// nothing is selected. Through the StyleWindowDialog setter, any dialog already open is
		/// detached and disposed first.
		/// </summary>
		protected void ExecuteEditCustomStyleCommand(object objArguments)
		{
			StyleWindowDialog = new StyleWindowVM(ServicesLocator, this, SelectedStyle != null ? SelectedStyle.Name : string.Empty);
		}

		public IFWDelegateCommand SubmitCommand { get; protected set; }

		/// <summary>
		/// The panel starts hidden in the first column. The commands are built here because Load
		/// adds ShowProjectSettings to the menu right after base.Load, so it must already exist.
		/// </summary>
		public PresentationSettingsVM()
		{
			Settings = new PanelSettings { Zone = PanelZone.FirstColumn, IsVisible = false };
			this.IsVisible = false;

			ShowProjectSettings = new IFWDelegateCommand(ExecuteShowProjectSettings, CanExecuteShowProjectSettings);
			
			SubmitCommand = new IFWDelegateCommand(ExecuteSubmitCommand);
		}

		/// <summary>
		/// Refreshes only when the panel turns visible; hiding it changes nothing here.
		/// </summary>
		protected override void HandleIsVisibleChanged(bool refOldValue, bool refNewValue)
		{
			base.HandleIsVisibleChanged(refOldValue, refNewValue);
			if (refNewValue)
				UpdateProjectsInfos();
		}

		/// <summary>
		/// Copies the current presentation into the editable fields. It returns early when no
		/// service or model is available, leaving every field as it was.
		/// </summary>
		private void UpdateProjectsInfos()
		{
			if (PresentationService == null ||
				PresentationService.PresentationModel == null)
				return;

			if (ServicesLocator.HasService<IExperienceStylesService>())
			{
				m_refExperienceStylesService = ServicesLocator.Resolve<IExperienceStylesService>();
			}

			// When the service reports no startup space but the model has spaces, the first space
			// is used: with spaces A and B and no startup space, A is chosen. With no spaces at
			// all, StartupSpace becomes whatever GetStartupSpace returns.
			if (PresentationService.GetStartupSpace() == null && PresentationService.PresentationModel.Spaces.Count > 0)
				StartupSpace = PresentationService.PresentationModel.Spaces[0];
			else
				StartupSpace = PresentationService.GetStartupSpace();

			PresentationHeight = PresentationService.PresentationModel.Height;
			PresentationWidth = PresentationService.PresentationModel.Width;
			PresentationPlatform = PresentationService.PresentationModel.Platform;
			AllowRemoteControl = PresentationService.PresentationModel.AllowRemoteControl;

			PresentationName = PresentationService.PresentationModel.Name;
			ListSpaces = PresentationService.PresentationModel.Spaces;

			// Requires Definition to be a DesignLocalPresentationDefinitionVM, since the result of
			// the as-cast is dereferenced directly.
			LoadingIndicatorStyles = (PresentationService.Presentation.Definition as DesignLocalPresentationDefinitionVM).GetAvailableLoadingIndicators();
			// Every definition whose name matches the runtime's current style is assigned in turn,
			// so if several match the last one wins. If none match, LoadingIndicatorStyle keeps
			// its previous value.
			foreach (DesignLoadingIndicatorDefinition definition in LoadingIndicatorStyles)
			{
				if (definition.Name.Equals(ServicesLocator.Resolve<IIFWRuntimeService>().LoadingIndicatorStyle))
				{
					LoadingIndicatorStyle = definition;
				}
			}

			KeyboardLanguage = PresentationService.PresentationModel.KeyboardLanguage;

			// Built once from all enum values with Undefined removed and USInternational moved to
			// the front. For enum values Undefined, X, USInternational, Y the list becomes
			// USInternational, X, Y.
			if (AvailableKeyboardLanguages == null)
			{
				var availableKeyboardLanguages = Enum.GetValues(typeof(IFWKeyboardLanguage)).Cast<IFWKeyboardLanguage>().ToList();
				availableKeyboardLanguages.Remove(IFWKeyboardLanguage.Undefined);
				availableKeyboardLanguages.Remove(IFWKeyboardLanguage.USInternational);
				availableKeyboardLanguages.Insert(0, IFWKeyboardLanguage.USInternational);
				AvailableKeyboardLanguages = new IFWObservableCollection<IFWKeyboardLanguage>(availableKeyboardLanguages);
			}			

			// Created only once. A SelectedIndex of -1 means no target is selected, so
			// ExecuteSubmitCommand keeps the width, height and platform fields as they are.
			if (ProjectTargets == null)
			{
				ProjectTargets = new ProjectTargetsVM();
				ProjectTargets.SelectedIndex = -1;
			}

			NavigateWithKeyboardEnabled = PresentationService.PresentationModel.NavigateWithKeyboardEnabled;
			// Clearing first means the Contains check in PopulateAvailableStyles only filters
			// duplicates inside the service's own list.
			AvailableStyles.Clear();
			PopulateAvailableStyles();
			
			// A new custom-style entry with no templates is appended last on each refresh; it is
			// recognised by name only.
			AvailableStyles.Add(new ExperienceStyleModel(null, CUSTOM_STYLE_TEXT, (SellaNex.Presentation.Model.Templates.TemplatesCollectionModel)null));
			// Selects the entry matching the model's templates without applying it again.
			SetCurrentSelectedStyle();
		}

		
		/// <summary>
		/// Appends each style from the service that the collection does not already contain, using
		/// ExperienceStyleModel's equality. A null or empty result adds nothing.
		/// </summary>
		private void PopulateAvailableStyles()
		{
			if (m_refExperienceStylesService == null)
				return;

			List<ExperienceStyleModel> styleModels = m_refExperienceStylesService.GetStyles();
			if (styleModels != null && styleModels.Any())
			{
				foreach (ExperienceStyleModel styleModel in styleModels)
				{
					if (!AvailableStyles.Contains(styleModel))
						AvailableStyles.Add(styleModel);
				}
			}
		}

		/// <summary>
		/// Recursively copies source into target, creating the target if needed and overwriting
		/// files that already exist. Hidden subdirectories, and any subdirectory whose FullName
		/// exactly equals excludeDirectory's, are skipped at every level. Only directories are
		/// checked for the hidden attribute; hidden files are still copied.
		/// </summary>
		protected void CopyDirectory(DirectoryInfo source, DirectoryInfo target, DirectoryInfo excludeDirectory = null)
		{
			if (!Directory.Exists(target.FullName))
			{
				Directory.CreateDirectory(target.FullName);
			}

			foreach (FileInfo fi in source.GetFiles())
			{
				fi.CopyTo(Path.Combine(target.ToString(), fi.Name), true);
			}

			foreach (DirectoryInfo diSourceSubDir in source.GetDirectories())
			{
				bool hidden = (diSourceSubDir.Attributes & FileAttributes.Hidden) == FileAttributes.Hidden;

				if (hidden)
					continue; // skip folder

				if (excludeDirectory != null && excludeDirectory.FullName == diSourceSubDir.FullName)
					continue; // skip excluded folder

				DirectoryInfo nextTargetSubDir = target.CreateSubdirectory(diSourceSubDir.Name);
				CopyDirectory(diSourceSubDir, nextTargetSubDir, excludeDirectory);
			}
		}

		/// <summary>
		/// Resolves the service from the locator rather than using the field, so the command is
		/// enabled only once a presentation model is loaded.
		/// </summary>
		private bool CanExecuteShowProjectSettings(object o)
		{
			return ServicesLocator != null && ServicesLocator.HasService<IPresentationService>()
					&& ServicesLocator.Resolve<IPresentationService>().PresentationModel != null;
		}

		/// <summary>
		/// A panel that is already visible is refreshed here directly. A hidden one is refreshed by
		/// HandleIsVisibleChanged as it becomes visible.
		/// </summary>
		private void ExecuteShowProjectSettings(object o)
		{
			if (IsVisible)
				UpdateProjectsInfos();
			this.IsVisible = true;
		}

		/// <summary>
		/// A selected project target overrides width, height and platform first, so the submitted
		/// values come from the target. ChangePresentationSettings is then wrapped in one undo
		/// recording; a missing loading indicator is sent as an empty name. The runtime's loading
		/// indicator is updated outside that recording, and the panel closes.
		/// </summary>
		protected void ExecuteSubmitCommand(object objArguments)
		{
			#region Size, Platform

			if (ProjectTargets != null && ProjectTargets.SelectedPresentationType != null)
			{
				PresentationHeight = ProjectTargets.SelectedPresentationType.PresentationHeight;
				PresentationWidth = ProjectTargets.SelectedPresentationType.PresentationWidth;
				PresentationPlatform = ProjectTargets.SelectedPresentationType.Platform;
			}

			#endregion	
			UndoHelper.TryStartActionRecording(ServicesLocator, "Changing presentation settings");
			refPresentationService.ChangePresentationSettings(PresentationName, LoadingIndicatorStyle != null ? LoadingIndicatorStyle.Name : "", PresentationWidth, PresentationHeight, StartupSpace, NavigateWithKeyboardEnabled, AllowRemoteControl, PresentationPlatform);
			UndoHelper.TryStopActionRecording(ServicesLocator);

			if (LoadingIndicatorStyle != null)
			{
				ServicesLocator.Resolve<IIFWRuntimeService>().LoadingIndicatorStyle = LoadingIndicatorStyle.Name;
			}

			this.IsVisible = false;
		}

		private void OnStyleInfosSubmitted(object sender, EventArgs args)
		{
			// SubmitStyleInfos must run before the property is cleared, because clearing it
			// disposes the dialog view model through HandleStyleWindowDialogChanged.
			if (StyleWindowDialog != null)
			{
				StyleWindowDialog.SubmitStyleInfos();
				StyleWindowDialog = null;
			}
		}

		private void OnStyleWindowCancelled(object sender, EventArgs args)
		{
			// Same order as submit: roll back the dialog's changes, then clear the property so the
			// dialog view model is detached and disposed.
			if (StyleWindowDialog != null)
			{
				StyleWindowDialog.CancelAllChanges();
				StyleWindowDialog = null;
			}
		}

		public override void Load(IIFWServicesLocator services)
		{
			// ServicesLocator is read only after base.Load, and the service is resolved before the
			// menu is built and the first refresh runs.
			base.Load(services);

			PresentationService = ServicesLocator.Resolve<IPresentationService>();

			MainMenuItemInfos Item = new MainMenuItemInfos();
			Item.Header = "Project settings";
			Item.MenuCategory = MainMenuItemInfos.MenuCategories.PresentationMenu;
			Item.Commands.Add(ShowProjectSettings);
			Item.IndexInMenu = 1;
			// Control plus the comma key invokes ShowProjectSettings; AutoRegisterShortcut asks
			// the menu service to register that shortcut.
			Item.InputKey = System.Windows.Input.Key.OemComma;
			Item.InputModifierKeys = System.Windows.Input.ModifierKeys.Control;
			Item.AutoRegisterShortcut = true;
			ServicesLocator.Resolve<IMainMenuService>().AddMenuItem(Item);

			UpdateProjectsInfos();
		}

		/// <summary>
		/// Resets only the zone; visibility is left as it is.
		/// </summary>
		public override void SetDefaultSettingsValues()
		{
			Settings.Zone = PanelZone.FirstColumn;
		}

		/// <summary>
		/// No settings migration is done between versions.
		/// </summary>
		public override void UpgradeSettings(PanelSettings panelSettings, int fromVersion, int toVersion)
		{
		}

		/// <summary>
		/// Selects the available style whose name matches, case-insensitively, the explicit default
		/// value of the templates resource. The ignore flag is set around the assignment so that
		/// selecting it does not inject or apply the style again. When the templates are not a
		/// resource value, the default is not a plain value, or no name matches, the selection
		/// stays as it was.
		/// </summary>
		public void SetCurrentSelectedStyle()
		{
			m_bIgnoreSelectedStyleChanges = true;
			
			if (PresentationService != null && PresentationService.PresentationModel != null && PresentationService.PresentationModel.Templates is ResourcePropertyValueModel)
			{
				ResourceModel refResourceModel = (PresentationService.PresentationModel.Templates as ResourcePropertyValueModel).Resource;
				if (refResourceModel != null && refResourceModel.DefaultValue is ValuePropertyValueModel)
				{
					ExperienceStyleModel experienceStyleModel = AvailableStyles.Where(item => item.Name.Equals((refResourceModel.DefaultValue as ValuePropertyValueModel).ExplicitValue, StringComparison.CurrentCultureIgnoreCase)).FirstOrDefault();
					if (experienceStyleModel != null)
					{
						SelectedStyle = experienceStyleModel;
					}
				}
			}
			m_bIgnoreSelectedStyleChanges = false;
		}
	}
}
