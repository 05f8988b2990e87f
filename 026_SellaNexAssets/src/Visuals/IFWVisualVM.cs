/*
 * Abstract view model for a visual node in a composite tree, tying together its view, its visual
 * control, its template collection and its input hosts. When the view changes, the old view is
 * detached (taken off screen, unbound, stripped of templates, released) and the new one attached
 * in mirror order. A view bound as a Visual part that is an input host is registered, so
 * input-request events dispatched through the composite reach the first registered host. Template
 * collections are reference counted, hooked for add, remove and apply notifications, inherited
 * down to visual children, and applied after a cascading tree event lets others update the
 * template context. Most remaining members are change-notifying properties that compare or
 * validate, store, run a Handle hook, notify and raise a typed event; Dispose tears down in a
 * fixed order and requires View to be null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Threading;

using SellaNex.Attributes;
using SellaNex.Events;
using SellaNex.SystemCore;
using SellaNex.Helpers;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel.Attributes;

using SellaNex.Assets.Services;
using SellaNex.Assets.Composites;
using SellaNex.Assets.Inputs;
using SellaNex.Assets.Controls;
using SellaNex.Assets.Templates;
using SellaNex.Assets.Templates.Generic;
using SellaNex.Assets.Common;
using SellaNex.Assets.Services.TemporaryVisuals;


namespace SellaNex.Assets.Visuals
{
	/// <summary>
	/// Subclasses supply View and call RaiseViewChanged when it changes; the handler hooked in the
	/// constructor does all the attach and detach work, so a view swap that never calls
	/// RaiseViewChanged leaves references, input hosts and templates as they were.
	/// </summary>
	public abstract class IFWVisualVM : IFWCompositeVM, IIFWViewComposite
	{
		# region Constructors
		/// <summary>
		/// Hooks this instance's own ViewChanged event so each RaiseViewChanged call runs
		/// OnViewChanged; Dispose removes this handler again.
		/// </summary>
		protected IFWVisualVM()
		{
			// Default dispatcher priority; callers can change it through the public setter.
			Priority = System.Windows.Threading.DispatcherPriority.Normal;
			
			ViewChanged += OnViewChanged;
		}

		# region Event Handlers
		/// <summary>
		/// Handles the same event that the inner IFWVisualViewModel
		/// 1. Affects the IsOnScreen of the inner IFWVisualViewModel's view
		/// 2. Keeps the composite and its parent refernce count in sync by adding/removing a reference
		/// When a composite is bound to one of its part, it is being referenced by its parent
		/// When this part is unbind, the composite loses its reference over this parent
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="args"></param>
		protected void OnViewChanged(object sender, IFWPropertyChangedEventArgs<IFWAbstractViewVM> args)
		{
			// Detach mirrors attach in reverse: the old view is taken off screen and unbound
			// (which unregisters it as an input host) before its templates and parent link are
			// cleared, and its reference is released last so it is still held during that cleanup.
			IFWAbstractViewVM refOldView = args.OldValue;
			IFWAbstractViewVM refNewView = args.NewValue;

			if (refOldView != null)
			{
				refOldView.IsOnScreen = false;
				UnbindFromPart(IFWCompositePartTypes.Visual, refOldView);
				if (this.Templates != null && refOldView is IIFWTemplatableChild)
					(refOldView as IIFWTemplatableChild).RemoveChildTemplates(this.Templates);
				refOldView.ParentVisual = null;
				refOldView.RemoveReference();
			}

			if (refNewView != null)
			{
				// The reference is taken first so the new view is held while it is bound and given
				// templates.
				refNewView.AddReference();
				refNewView.ParentVisual = this;
				BindToPart(IFWCompositePartTypes.Visual, refNewView);
				if (this.Templates != null && refNewView is IIFWTemplatableChild)
					(refNewView as IIFWTemplatableChild).AddChildTemplates(this.Templates);
				// Keeps the rule shared with HandleVisualControlChanged: the view is on screen
				// exactly when a visual control is set. A view attached before any control exists
				// starts with IsOnScreen false and becomes true when VisualControl is later
				// assigned.
				refNewView.IsOnScreen = (VisualControl != null);
			}
		}

		/// <summary>
		/// Subscribed to EventDispatched only while at least one input host is registered; only
		/// IFWInputRequestedEventArgs are acted on, and any other dispatched event passes through
		/// with its propagation flag untouched.
		/// </summary>
		protected void OnCompositeEventForInputRequestDispatched(IIFWComposite source, IFWDispatchedEventArgs refDispatchedEventArgs)
		{
			System.EventArgs refEvent = refDispatchedEventArgs.DispatchedEvent;

			if (refEvent is Inputs.EventArgs.IFWInputRequestedEventArgs)
			{
				// Only the first registered host is asked. Because this handler is attached only
				// while m_lstInputHosts holds an entry, index 0 exists as long as hosts are added
				// and removed through RegisterInputHostPart and UnregisterInputHostPart.
				bool bRequestHandled = m_lstInputHosts[0].HandleInputRequest((refEvent as Inputs.EventArgs.IFWInputRequestedEventArgs).Context);

				// Input request are propagating unless someone said otherwise
				refDispatchedEventArgs.IsPropagating = !bRequestHandled;
			}
		}
		# endregion

		# region Children managment methods

		/// <summary>
		/// Inherit templates when a IFWVisualVM child is added
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="refChild"></param>
		protected override void OnChildAdded(object sender, IFWTreeViewModel refChild)
		{
			// Base handling runs first. A visual child added under a parent with templates gets
			// its own collection, created with the parent's ServicesLocator if it has none, and
			// inherits the parent's templates into it; non-visual children and parents without
			// templates are left alone.
			base.OnChildAdded(sender, refChild);
			IFWVisualVM refVisualChild = refChild as IFWVisualVM;
			if (refVisualChild != null && this.Templates != null)
			{
				if (refVisualChild.Templates == null)
					refVisualChild.Templates = new IFWTemplatesCollection() { ServicesLocator = this.ServicesLocator };
				refVisualChild.Templates.InheritTemplates(this.Templates);
			}
		}
		#endregion

		# endregion

		# region Composite Management methods

		/// <summary>
		/// A removed template is taken out of the view, when the view accepts templates, and out of
		/// each visual child's collection; unlike on addition, templates are not reapplied here.
		/// </summary>
		private void OnTemplatesItemRemoved(object sender, IFWGenericEventArgs<IFWTemplate> args)
		{
			if (View is IIFWTemplatableChild)
				(View as IIFWTemplatableChild).RemoveChildTemplate(args.Param);

			RemoveTemplateFromChilds(args.Param);
		}

		private void OnTemplatesItemAdded(object sender, IFWGenericEventArgs<IFWTemplate> args)
		{
			// The whole collection, not only the added template, is passed to the view.
			if (View is IIFWTemplatableChild)
				(View as IIFWTemplatableChild).AddChildTemplates(this.Templates);

			// A template arriving without a ServicesLocator adopts this visual's locator.
			if (args.Param.ServicesLocator == null)
				args.Param.ServicesLocator = this.ServicesLocator;

			// Children are updated before ApplyTemplates runs, so they already hold the new
			// template when this visual applies its own.
			AddTemplateToChilds(args.Param);
			ApplyTemplates();
		}

		/// <summary>
		/// Base binding happens first; only items bound in the Visual slot that implement
		/// IIFWInputHost are registered, so a host bound under any other part type gets no input
		/// requests from here.
		/// </summary>
		protected override void BindToPart(IFWCompositePartTypes ePart, IFWAbstractLibraryItem refLibraryItem)
		{
			base.BindToPart(ePart, refLibraryItem);

			// This is where all visuals can receive interest to input events

			if (ePart == IFWCompositePartTypes.Visual && refLibraryItem is IIFWInputHost)
			{
				RegisterInputHostPart(refLibraryItem as IIFWInputHost);
			}
		}

		/// <summary>
		/// Counterpart of BindToPart with the same filter, so a host registered as a Visual part is
		/// unregistered when that part is unbound.
		/// </summary>
		public override void UnbindFromPart(IFWCompositePartTypes ePart, IFWAbstractLibraryItem refLibraryItem)
		{
			base.UnbindFromPart(ePart, refLibraryItem);

			// This is where all visuals remove interest to input events

			if (ePart == IFWCompositePartTypes.Visual && refLibraryItem is IIFWInputHost)
			{
				UnregisterInputHostPart(refLibraryItem as IIFWInputHost);
			}
		}

		/// <summary>
		/// Duplicates are ignored, so binding the same host twice adds it once. The dispatch
		/// handler is attached only on the move from zero to one host, which keeps it from being
		/// subscribed twice.
		/// </summary>
		protected void RegisterInputHostPart(IIFWInputHost refInputHost)
		{
			if (!m_lstInputHosts.Contains(refInputHost))
			{
				m_lstInputHosts.Add(refInputHost);

				// First one ? Let's listen to input request dispatched
				if (m_lstInputHosts.Count() == 1)
				{
					EventDispatched += new EventDispatchedHandler(OnCompositeEventForInputRequestDispatched);
				}
			}
		}

		/// <summary>
		/// Unknown hosts are ignored; the dispatch handler is detached only when the last host
		/// leaves, matching the single subscription made in RegisterInputHostPart.
		/// </summary>
		protected void UnregisterInputHostPart(IIFWInputHost refInputHost)
		{
			if (m_lstInputHosts.Contains(refInputHost))
			{
				m_lstInputHosts.Remove(refInputHost);

				// Now empty
				if (m_lstInputHosts.Count() == 0)
				{
					EventDispatched -= new EventDispatchedHandler(OnCompositeEventForInputRequestDispatched);
				}
			}
		}

		# region Protected methods
		/// <summary>
		/// Called by the VisualControl setter before PropertyChanged and VisualControlChanged, so
		/// listeners see the view's IsOnScreen already updated; an override that skips base leaves
		/// IsOnScreen unchanged.
		/// </summary>
		protected virtual void HandleVisualControlChanged(IIFWVisualControl refOldValue, IIFWVisualControl refNewValue)
		{
			if (View != null)
				View.IsOnScreen = (refNewValue != null);
		}

		/// <summary>
		/// Empty hook, called by the IsVisible setter before its notifications go out.
		/// </summary>
		protected virtual void HandleIsVisibleChanged(bool refOldValue, bool refNewValue)
		{
		}

		# region templates handling

		/// <summary>
		/// Called by the Templates setter after PropertyChanged but before TemplatesChanged. The
		/// old collection is unhooked, its templates are removed from the view and from each visual
		/// child's collection, and its reference is released. The new collection is referenced
		/// first, hooked, pushed to the view and inherited by each visual child (a child without a
		/// collection gets a new one sharing this ServicesLocator), then applied.
		/// </summary>
		protected virtual void HandleTemplatesChanged(IFWTemplatesCollection refOldValue, IFWTemplatesCollection refNewValue)
		{
			if (refOldValue != null)
			{
				refOldValue.TemplateAdded -= this.OnTemplatesItemAdded;
				refOldValue.TemplateRemoved -= this.OnTemplatesItemRemoved;
				refOldValue.ApplyRequested -= OnTemplatesCollectionApplyRequested;

				if (View is IIFWTemplatableChild)
					(View as IIFWTemplatableChild).RemoveChildTemplates(refOldValue);

				if (Children != null)
				{
					foreach (IFWTreeViewModel refChild in Children)
					{
						IFWVisualVM refVisualChild = refChild as IFWVisualVM;
						if (refVisualChild != null && refVisualChild.Templates != null)
							refVisualChild.Templates.RemoveTemplates(refOldValue);
					}
				}
				// Released only after every step that still reads the old collection.
				refOldValue.RemoveReference();
			}

			if (refNewValue != null)
			{
				refNewValue.AddReference();
				refNewValue.TemplateAdded += this.OnTemplatesItemAdded;
				refNewValue.TemplateRemoved += this.OnTemplatesItemRemoved;
				refNewValue.ApplyRequested += OnTemplatesCollectionApplyRequested;

				if (View is IIFWTemplatableChild)
					(View as IIFWTemplatableChild).AddChildTemplates(refNewValue);

				if (Children != null)
				{
					foreach (IFWTreeViewModel refChild in Children)
					{
						IFWVisualVM refVisualChild = refChild as IFWVisualVM;
						if (refVisualChild != null)
						{
							if (refVisualChild.Templates == null)
								refVisualChild.Templates = new IFWTemplatesCollection() { ServicesLocator = this.ServicesLocator };
							refVisualChild.Templates.InheritTemplates(refNewValue);
						}
					}
				}

				// Applying happens only for a non-null collection; setting Templates to null
				// removes templates but applies nothing.
				ApplyTemplates();
			}
		}

		/// <summary>
		/// Lets the collection ask its owner to reapply; the result of ApplyTemplates is discarded
		/// here.
		/// </summary>
		private void OnTemplatesCollectionApplyRequested(object sender, EventArgs eventArgs)
		{
			ApplyTemplates();
		}
		#endregion

		/// <summary>
		/// Moves this visual's ViewInfosInitialized subscription from the old parent to the new
		/// one, so only the current parent can trigger a reapply. The is checks already exclude
		/// null, and parents that are not IFWVisualVM get no subscription.
		/// </summary>
		protected override void HandleParentChanged(IFWTreeViewModel refOldParent, IFWTreeViewModel refNewParent)
		{
			base.HandleParentChanged(refOldParent, refNewParent);
			if (refOldParent != null && refOldParent is IFWVisualVM)
				(refOldParent as IFWVisualVM).ViewInfosInitialized -= this.OnParentViewInfosInitialized;
			if (refNewParent != null && refNewParent is IFWVisualVM)
				(refNewParent as IFWVisualVM).ViewInfosInitialized += this.OnParentViewInfosInitialized;
		}

		/// <summary>
		/// Empty hook, called by the HasBeenGenerated setter before its notifications.
		/// </summary>
		protected virtual void HandleHasBeenGeneratedChanged(bool refOldValue, bool refNewValue)
		{
		}

		/// <summary>
		/// Reapplies templates, if any, when the parent raises ViewInfosInitialized; the arguments,
		/// which RaiseViewInfosInitialized passes as null, are not read.
		/// </summary>
		private void OnParentViewInfosInitialized(object sender, EventArgs e)
		{
			if (this.Templates != null)
				ApplyTemplates();
		}

		# region Virtual methods
		/// <summary>
		/// Apply templates if needed (if there are templates)
		/// </summary>
		/// <returns>The result of the apply</returns>
		protected virtual IFWTemplatesApplyResult ApplyTemplates()
		{
			// The context is created lazily on the first apply and reused afterwards. Before each
			// apply a cascading RequestTemplateContextUpdating tree event carrying the context is
			// raised so handlers can update it, and the templates are then applied to this visual
			// with that context. Without templates nothing is raised and EmptyResult is returned.
			if (this.Templates != null)
			{
				if (TemplateContext == null)
					TemplateContext = new IFWTemplateContext();
				RaiseRequestTemplateContextUpdating(TemplateContext);
				return (this.Templates.ApplyTemplatesOnVisual(this, TemplateContext));
			}
			else
				return (IFWTemplatesApplyResult.EmptyResult);
		}

		/// <summary>
		/// Each visual child re-inherits this visual's full collection through InheritTemplates; a
		/// child without a collection first gets one sharing this ServicesLocator.
		/// </summary>
		protected virtual void AddTemplateToChilds(IFWTemplate refTemplate)
		{
			if (Children != null)
			{
				foreach (IFWTreeViewModel refChild in Children)
				{
					IFWVisualVM refVisualChild = refChild as IFWVisualVM;
					if (refVisualChild != null)
					{
						if (refVisualChild.Templates == null)
							refVisualChild.Templates = new IFWTemplatesCollection() { ServicesLocator = this.ServicesLocator };
						refVisualChild.Templates.InheritTemplates(this.Templates);
					}
				}
			}
		}

		/// <summary>
		/// Removes just the given template from each visual child that has a collection; children
		/// without one are skipped rather than given an empty collection.
		/// </summary>
		protected virtual void RemoveTemplateFromChilds(IFWTemplate refTemplate)
		{
			if (Children != null)
			{
				foreach (IFWTreeViewModel refChild in Children)
				{
					IFWVisualVM refVisualChild = refChild as IFWVisualVM;
					if (refVisualChild != null && refVisualChild.Templates != null)
						refVisualChild.Templates.RemoveTemplate(refTemplate);
				}
			}
		}
		#endregion
		# endregion
		# endregion

		# region Dispose methods

		/// <summary>
		/// Tears down in a fixed order: the visual is removed from the temporary visuals mapping
		/// when IsTemporary, and unreferenced there as a parent visual in every case; VisualControl
		/// is cleared, which takes a still-present view off screen; Templates is cleared, which
		/// unhooks and releases the collection; then the own ViewChanged handler and
		/// ServicesLocator are cleared. A subclass must release its View before this runs,
		/// otherwise the exception comes after that teardown and base.Dispose is not reached.
		/// </summary>
		public override void Dispose()
		{
			if (IsTemporary)
				IFWTemporaryVisualsMappingServiceHelper.RemoveTemporaryVisual(ServicesLocator, this);
			IFWTemporaryVisualsMappingServiceHelper.UnreferenceParentVisual(ServicesLocator, this);
			VisualControl = null;
			Templates = null;
			ViewChanged -= this.OnViewChanged;
			ServicesLocator = null;
			if (View != null)
				throw new InvalidOperationException("The View of an IFWVisualVM must be null when disposing");
			base.Dispose();
		}
# endregion

# region Extended Properties
		#region Name
		/// <summary>
		/// Handlers are kept in a private delegate combined by hand in the event accessors; most
		/// events below follow this pattern, while RequestTemplateContextUpdating goes through tree
		/// event handlers instead.
		/// </summary>
		private IFWPropertyChangedEventHandler<string> m_refNameChangedHandler;

		/// <summary>
		/// Read-only and abstract; subclasses supply the view, and the protected m_refView field
		/// below is there to hold it.
		/// </summary>
		[IFWShowHeaderAttribute(false)]
		[System.ComponentModel.Browsable(false)]
		[IFWEditableAttribute(false)]
		public abstract IFWAbstractViewVM View
		{
			get;
		}

		protected IFWAbstractViewVM m_refView;

		/// <summary>
		/// Starts as an empty string rather than null; the getter returns null only if null is
		/// assigned.
		/// </summary>
		protected string m_refName = "";
		[IFWEditable(true)]
		[System.ComponentModel.Category("View|Properties")]
		[System.ComponentModel.Browsable(true)]
		[IFWShowHeaderAttribute(true)]
		public virtual string Name
		{
			get { return m_refName; }
			set
			{
				string oldValue = m_refName;
				// Only a real change notifies; PropertyChanged is raised before the typed
				// NameChanged event, and Name has no Handle hook.
				if (oldValue != value)
				{
					m_refName = value;
					NotifyPropertyChanged("Name");
					RaiseNameChanged(oldValue, m_refName);
				}
			}
		}

		public event IFWPropertyChangedEventHandler<string> NameChanged
		{
			add
			{
				m_refNameChangedHandler = (IFWPropertyChangedEventHandler<string>)Delegate.Combine(m_refNameChangedHandler, value);
			}
			remove
			{
				m_refNameChangedHandler = (IFWPropertyChangedEventHandler<string>)Delegate.Remove(m_refNameChangedHandler, value);
			}
		}

		protected void RaiseNameChanged(string refOldValue, string refNewValue)
		{
			if (m_refNameChangedHandler != null)
				m_refNameChangedHandler(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
		}
		#endregion

		#region VisualControl
		private IFWPropertyChangedEventHandler<IIFWVisualControl> m_refVisualControlChangedHandler;

		/// <summary>
		/// The Control that is used in the 3D environment.
		/// </summary>
		[IstarSync(skip = true)]
		public IIFWVisualControl VisualControl
		{
			get { return m_refVisualControl; }
			set
			{
				IIFWVisualControl oldValue = m_refVisualControl;
				// Compared by reference; the Handle hook runs before PropertyChanged and
				// VisualControlChanged.
				if (m_refVisualControl != value)
				{
					m_refVisualControl = value;
					HandleVisualControlChanged(oldValue, m_refVisualControl);
					NotifyPropertyChanged("VisualControl");
					RaiseVisualControlChanged(oldValue, m_refVisualControl);
				}
			}
		}

		protected IIFWVisualControl m_refVisualControl;

		public event IFWPropertyChangedEventHandler<IIFWVisualControl> VisualControlChanged
		{
			add
			{
				m_refVisualControlChangedHandler = (IFWPropertyChangedEventHandler<IIFWVisualControl>)Delegate.Combine(m_refVisualControlChangedHandler, value);
			}
			remove
			{
				m_refVisualControlChangedHandler = (IFWPropertyChangedEventHandler<IIFWVisualControl>)Delegate.Remove(m_refVisualControlChangedHandler, value);
			}
		}

		protected void RaiseVisualControlChanged(IIFWVisualControl refOldValue, IIFWVisualControl refNewValue)
		{
			if (m_refVisualControlChangedHandler != null)
				m_refVisualControlChangedHandler(this, new IFWPropertyChangedEventArgs<IIFWVisualControl>(refOldValue, refNewValue));
		}
		#endregion

		#region IsVisible
		private IFWPropertyChangedEventHandler<bool> m_refIsVisibleChangedHandler;

		/// <summary>
		/// Starts false, so a new visual is not visible until set.
		/// </summary>
		protected bool m_bIsVisible = false;
		/// <summary>
		/// Indicates if the visual is going to be displayed within the 3D environment. 
		/// This is mostly related to distant visualization where some elements can remain in the 3D environment but be marked as "not visible"
		/// </summary>
		[System.ComponentModel.Browsable(true)]
		[System.ComponentModel.Category("View|Properties")]
		[IstarSync(skip = true)]
		public bool IsVisible
		{
			get { return m_bIsVisible; }
			set
			{
				bool oldValue = m_bIsVisible;
				if (oldValue != value)
				{
					m_bIsVisible = value;
					HandleIsVisibleChanged(oldValue, m_bIsVisible);
					NotifyPropertyChanged("IsVisible");
					RaiseIsVisibleChanged(oldValue, m_bIsVisible);
				}
			}
		}

		public event IFWPropertyChangedEventHandler<bool> IsVisibleChanged
		{
			add
			{
				m_refIsVisibleChangedHandler = (IFWPropertyChangedEventHandler<bool>)Delegate.Combine(m_refIsVisibleChangedHandler, value);
			}
			remove
			{
				m_refIsVisibleChangedHandler = (IFWPropertyChangedEventHandler<bool>)Delegate.Remove(m_refIsVisibleChangedHandler, value);
			}
		}

		protected void RaiseIsVisibleChanged(bool refOldValue, bool refNewValue)
		{
			if (m_refIsVisibleChangedHandler != null)
				m_refIsVisibleChangedHandler(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
		}
		#endregion

		#region Templates

		private IFWPropertyChangedEventHandler<IFWTemplatesCollection> m_refTemplatesChangedHandler;
		protected IFWTemplatesCollection m_refTemplates = null;

		[IFWRegisterChild]
		[System.ComponentModel.Browsable(true)]
		public IFWTemplatesCollection Templates
		{
			get { return m_refTemplates; }
			set
			{
				IFWTemplatesCollection oldValue = m_refTemplates;
				// Unlike the other setters here, PropertyChanged is raised before the Handle hook,
				// so PropertyChanged listeners see the new collection before it is referenced,
				// hooked and applied.
				if (m_refTemplates != value)
				{
					m_refTemplates = value;
					NotifyPropertyChanged("Templates");
					HandleTemplatesChanged(oldValue, m_refTemplates);
					RaiseTemplatesChanged(oldValue, m_refTemplates);
				}
			}
		}

		public event IFWPropertyChangedEventHandler<IFWTemplatesCollection> TemplatesChanged
		{
			add
			{
				m_refTemplatesChangedHandler = (IFWPropertyChangedEventHandler<IFWTemplatesCollection>)Delegate.Combine(m_refTemplatesChangedHandler, value);
			}
			remove
			{
				m_refTemplatesChangedHandler = (IFWPropertyChangedEventHandler<IFWTemplatesCollection>)Delegate.Remove(m_refTemplatesChangedHandler, value);
			}
		}

		protected void RaiseTemplatesChanged(IFWTemplatesCollection refOldValue, IFWTemplatesCollection refNewValue)
		{
			if (m_refTemplatesChangedHandler != null)
				m_refTemplatesChangedHandler(this, new IFWPropertyChangedEventArgs<IFWTemplatesCollection>(refOldValue, refNewValue));
		}
		#endregion

		#region TemplateContext

		private IFWPropertyChangedEventHandler<IFWTemplateContext> m_refTemplateContextChangedHandler;

		/// <summary>
		/// The visual context
		/// </summary>
		protected IFWTemplateContext m_refTemplateContext;

		public IFWTemplateContext TemplateContext
		{
			get { return m_refTemplateContext; }
			set
			{
				IFWTemplateContext oldValue = m_refTemplateContext;
				// A context assigned here replaces the one ApplyTemplates would otherwise create
				// lazily; HandleTemplateContextChanged is an empty hook for subclasses.
				if (m_refTemplateContext != value)
				{
					m_refTemplateContext = value;
					HandleTemplateContextChanged(oldValue, m_refTemplateContext);
					NotifyPropertyChanged("TemplateContext");
					RaiseTemplateContextChanged(oldValue, m_refTemplateContext);
				}
			}
		}

		public event IFWPropertyChangedEventHandler<IFWTemplateContext> TemplateContextChanged
		{
			add
			{
				m_refTemplateContextChangedHandler = (IFWPropertyChangedEventHandler<IFWTemplateContext>)Delegate.Combine(m_refTemplateContextChangedHandler, value);
			}
			remove
			{
				m_refTemplateContextChangedHandler = (IFWPropertyChangedEventHandler<IFWTemplateContext>)Delegate.Remove(m_refTemplateContextChangedHandler, value);
			}
		}

		protected void RaiseTemplateContextChanged(IFWTemplateContext refOldValue, IFWTemplateContext refNewValue)
		{
			if (m_refTemplateContextChangedHandler != null)
				m_refTemplateContextChangedHandler(this, new IFWPropertyChangedEventArgs<IFWTemplateContext>(refOldValue, refNewValue));
		}

		protected virtual void HandleTemplateContextChanged(IFWTemplateContext refOldValue, IFWTemplateContext refNewValue)
		{
		}
		#endregion
		#endregion

		#region Properties
		#region HasVisualBeenSetByModel
		/// <summary>
		/// Plain flag that only raises PropertyChanged; it has no typed event or Handle hook.
		/// </summary>
		protected bool m_refHasVisualBeenSetByModel;
		public bool HasVisualBeenSetByModel
		{
			get
			{
				return m_refHasVisualBeenSetByModel;
			}
			set
			{
				if (m_refHasVisualBeenSetByModel != value)
				{
					m_refHasVisualBeenSetByModel = value;
					NotifyPropertyChanged("HasVisualBeenSetByModel");
				}
			}
		}
		#endregion

		#region HasBeenGenerated
		private IFWPropertyChangedEventHandler<bool> m_refHasBeenGeneratedChangedHandler;

		protected bool m_refHasBeenGenerated;
		public bool HasBeenGenerated
		{
			get
			{
				return m_refHasBeenGenerated;
			}
			set
			{
				bool refOldValue = m_refHasBeenGenerated;
				// Order matches VisualControl: hook, then PropertyChanged, then
				// HasBeenGeneratedChanged.
				if (m_refHasBeenGenerated != value)
				{
					m_refHasBeenGenerated = value;
					HandleHasBeenGeneratedChanged(refOldValue, m_refHasBeenGenerated);
					NotifyPropertyChanged("HasBeenGenerated");
					RaiseHasBeenGeneratedChanged(refOldValue, m_refHasBeenGenerated);
				}
			}
		}

		public event IFWPropertyChangedEventHandler<bool> HasBeenGeneratedChanged
		{
			add
			{
				m_refHasBeenGeneratedChangedHandler = (IFWPropertyChangedEventHandler<bool>)Delegate.Combine(m_refHasBeenGeneratedChangedHandler, value);
			}
			remove
			{
				m_refHasBeenGeneratedChangedHandler = (IFWPropertyChangedEventHandler<bool>)Delegate.Remove(m_refHasBeenGeneratedChangedHandler, value);
			}
		}

		protected void RaiseHasBeenGeneratedChanged(bool refOldValue, bool refNewValue)
		{
			if (m_refHasBeenGeneratedChangedHandler != null)
				m_refHasBeenGeneratedChangedHandler(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
		}
		#endregion
		# region RendererContext
		#region Definition
		private IFWPropertyChangedEventHandler<string> m_refInheritedRendererContextChangedHandler;
		/// <summary>
		/// Both renderer contexts start with the same default string until assigned.
		/// </summary>
		protected string m_refInheritedRendererContext = "WPF 2D";


		private IFWPropertyChangedEventHandler<string> m_refCurrentRendererContextChangedHandler;
		protected string m_refCurrentRendererContext = "WPF 2D";
		
		#endregion

		#region Inherited Renderer Context
		[IFWComposer(Description = "Indicates the inherited renderer context. It's basically the renderer of its parent", DisplayedName = "", Category = "", IsBrowsable = false)]
		[IFWViewModelInterfaceProperty]
		public string InheritedRendererContext
		{
			get { return m_refInheritedRendererContext; }
			set
			{
				string oldValue = m_refInheritedRendererContext;
				// The change passes through an overridable validator that by default accepts any
				// value different from the current one; when an override rejects it, no hook,
				// PropertyChanged or typed event runs. IsTemporary, IsDropTarget,
				// IsDraggableVisual and CurrentRendererContext are gated the same way.
				if (ValidateInheritedRendererContextChange(oldValue, value))
				{
					m_refInheritedRendererContext = value;
					HandleInheritedRendererContextChanged(oldValue, m_refInheritedRendererContext);
					NotifyPropertyChanged("InheritedRendererContext");
					RaiseInheritedRendererContextChanged(oldValue, m_refInheritedRendererContext);
				}
			}
		}

		public event IFWPropertyChangedEventHandler<string> InheritedRendererContextChanged
		{
			add
			{
				m_refInheritedRendererContextChangedHandler = (IFWPropertyChangedEventHandler<string>)Delegate.Combine(m_refInheritedRendererContextChangedHandler, value);
			}
			remove
			{
				m_refInheritedRendererContextChangedHandler = (IFWPropertyChangedEventHandler<string>)Delegate.Remove(m_refInheritedRendererContextChangedHandler, value);
			}
		}

		protected void RaiseInheritedRendererContextChanged(string refOldValue, string refNewValue)
		{
			if (m_refInheritedRendererContextChangedHandler != null)
				m_refInheritedRendererContextChangedHandler(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
		}

		protected virtual bool ValidateInheritedRendererContextChange(string refOldValue, string refRequestedValue)
		{
			return (refOldValue != refRequestedValue);
		}

		protected virtual void HandleInheritedRendererContextChanged(string refOldValue, string refNewValue)
		{
		}
		#endregion

		#region Current Renderer Context

		[IFWViewModelInterfaceProperty]
		[IFWComposer(Description = "Indicates the inherited renderer context. It's basically the renderer of its parent", DisplayedName = "", Category = "", IsBrowsable = false)]
		public string CurrentRendererContext
		{
			get { return m_refCurrentRendererContext; }
			set
			{
				string oldValue = m_refCurrentRendererContext;
				if (ValidateCurrentRendererContextChange(oldValue, value))
				{
					m_refCurrentRendererContext = value;
					HandleCurrentRendererContextChanged(oldValue, m_refCurrentRendererContext);
					NotifyPropertyChanged("CurrentRendererContext");
					RaiseCurrentRendererContextChanged(oldValue, m_refCurrentRendererContext);
				}
			}
		}

		public event IFWPropertyChangedEventHandler<string> CurrentRendererContextChanged
		{
			add
			{
				m_refCurrentRendererContextChangedHandler = (IFWPropertyChangedEventHandler<string>)Delegate.Combine(m_refCurrentRendererContextChangedHandler, value);
			}
			remove
			{
				m_refCurrentRendererContextChangedHandler = (IFWPropertyChangedEventHandler<string>)Delegate.Remove(m_refCurrentRendererContextChangedHandler, value);
			}
		}

		protected void RaiseCurrentRendererContextChanged(string refOldValue, string refNewValue)
		{
			if (m_refCurrentRendererContextChangedHandler != null)
				m_refCurrentRendererContextChangedHandler(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
		}

		protected virtual bool ValidateCurrentRendererContextChange(string refOldValue, string refRequestedValue)
		{
			return (refOldValue != refRequestedValue);
		}

		protected virtual void HandleCurrentRendererContextChanged(string refOldValue, string refNewValue)
		{
		}
		#endregion
		# endregion

		#region IsTemporary
		private IFWPropertyChangedEventHandler<bool> m_refIsTemporaryChangedHandler;

		/// <summary>
		/// Indicates if the element has been created automatically by the application or by a service
		/// </summary>
		[IFWViewModelInterfaceProperty]
		public bool IsTemporary
		{
			get { return m_refIsTemporary; }
			// Only code in the same assembly can set this flag; Dispose reads it to decide whether
			// to remove the visual from the temporary visuals mapping.
			internal set
			{
				bool oldValue = m_refIsTemporary;
				if (ValidateIsTemporaryChange(oldValue, value))
				{
					m_refIsTemporary = value;
					HandleIsTemporaryChanged(oldValue, m_refIsTemporary);
					NotifyPropertyChanged("IsTemporary");
					RaiseIsTemporaryChanged(oldValue, m_refIsTemporary);
				}
			}
		}

		protected bool m_refIsTemporary = false;

		public event IFWPropertyChangedEventHandler<bool> IsTemporaryChanged
		{
			add
			{
				m_refIsTemporaryChangedHandler = (IFWPropertyChangedEventHandler<bool>)Delegate.Combine(m_refIsTemporaryChangedHandler, value);
			}
			remove
			{
				m_refIsTemporaryChangedHandler = (IFWPropertyChangedEventHandler<bool>)Delegate.Remove(m_refIsTemporaryChangedHandler, value);
			}
		}

		protected void RaiseIsTemporaryChanged(bool refOldValue, bool refNewValue)
		{
			if (m_refIsTemporaryChangedHandler != null)
				m_refIsTemporaryChangedHandler(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
		}

		protected virtual bool ValidateIsTemporaryChange(bool refOldValue, bool refRequestedValue)
		{
			return (refOldValue != refRequestedValue);
		}

		protected virtual void HandleIsTemporaryChanged(bool refOldValue, bool refNewValue)
		{
		}

		#endregion

		#region IsDropTarget
		private IFWPropertyChangedEventHandler<bool> m_refIsDropTargetChangedHandler;

		/// <summary>
		/// Indicates if the element has been selected to be a drop target
		/// </summary>
		[IFWViewModelInterfaceProperty]
		public bool IsDropTarget
		{
			get { return m_refIsDropTarget; }
			set
			{
				bool oldValue = m_refIsDropTarget;
				// Normally driven by ReferenceDropTarget and UnreferenceDropTarget; assigning
				// through this setter directly leaves m_nDropTargetReferenceCount unchanged.
				if (ValidateIsDropTargetChange(oldValue, value))
				{
					m_refIsDropTarget = value;
					HandleIsDropTargetChanged(oldValue, m_refIsDropTarget);
					NotifyPropertyChanged("IsDropTarget");
					RaiseIsDropTargetChanged(oldValue, m_refIsDropTarget);
				}
			}
		}

		protected bool m_refIsDropTarget = false;

		public event IFWPropertyChangedEventHandler<bool> IsDropTargetChanged
		{
			add
			{
				m_refIsDropTargetChangedHandler = (IFWPropertyChangedEventHandler<bool>)Delegate.Combine(m_refIsDropTargetChangedHandler, value);
			}
			remove
			{
				m_refIsDropTargetChangedHandler = (IFWPropertyChangedEventHandler<bool>)Delegate.Remove(m_refIsDropTargetChangedHandler, value);
			}
		}

		protected void RaiseIsDropTargetChanged(bool refOldValue, bool refNewValue)
		{
			if (m_refIsDropTargetChangedHandler != null)
				m_refIsDropTargetChangedHandler(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
		}

		protected virtual bool ValidateIsDropTargetChange(bool refOldValue, bool refRequestedValue)
		{
			return (refOldValue != refRequestedValue);
		}

		protected virtual void HandleIsDropTargetChanged(bool refOldValue, bool refNewValue)
		{
		}
		#endregion

		#region IsDraggableVisual
		private IFWPropertyChangedEventHandler<bool> m_refIsDraggableVisualChangedHandler;

		/// <summary>
		/// Indicates if the element has been selected to be draggable
		/// </summary>
		[IFWViewModelInterfaceProperty]
		public bool IsDraggableVisual
		{
			get { return m_refIsDraggableVisual; }
			set
			{
				bool oldValue = m_refIsDraggableVisual;
				// Normally driven by ReferenceDraggableVisual and UnreferenceDraggableVisual; a
				// direct assignment leaves the count unchanged.
				if (ValidateIsDraggableVisualChange(oldValue, value))
				{
					m_refIsDraggableVisual = value;
					HandleIsDraggableVisualChanged(oldValue, m_refIsDraggableVisual);
					NotifyPropertyChanged("IsDraggableVisual");
					RaiseIsDraggableVisualChanged(oldValue, m_refIsDraggableVisual);
				}
			}
		}

		protected bool m_refIsDraggableVisual = false;

		public event IFWPropertyChangedEventHandler<bool> IsDraggableVisualChanged
		{
			add
			{
				m_refIsDraggableVisualChangedHandler = (IFWPropertyChangedEventHandler<bool>)Delegate.Combine(m_refIsDraggableVisualChangedHandler, value);
			}
			remove
			{
				m_refIsDraggableVisualChangedHandler = (IFWPropertyChangedEventHandler<bool>)Delegate.Remove(m_refIsDraggableVisualChangedHandler, value);
			}
		}

		protected void RaiseIsDraggableVisualChanged(bool refOldValue, bool refNewValue)
		{
			if (m_refIsDraggableVisualChangedHandler != null)
				m_refIsDraggableVisualChangedHandler(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
		}

		protected virtual bool ValidateIsDraggableVisualChange(bool refOldValue, bool refRequestedValue)
		{
			return (refOldValue != refRequestedValue);
		}

		protected virtual void HandleIsDraggableVisualChanged(bool refOldValue, bool refNewValue)
		{
		}
		#endregion
		#endregion

		#region Signals
		#region View
		private IFWPropertyChangedEventHandler<IFWAbstractViewVM> m_refViewChangedHandler;

		public event IFWPropertyChangedEventHandler<IFWAbstractViewVM> ViewChanged
		{
			add
			{
				m_refViewChangedHandler = (IFWPropertyChangedEventHandler<IFWAbstractViewVM>)Delegate.Combine(m_refViewChangedHandler, value);
			}
			remove
			{
				m_refViewChangedHandler = (IFWPropertyChangedEventHandler<IFWAbstractViewVM>)Delegate.Remove(m_refViewChangedHandler, value);
			}
		}

		/// <summary>
		/// PropertyChanged for View is raised only when ViewChanged has subscribers; the
		/// constructor's own subscription provides one until Dispose removes it. OnViewChanged,
		/// subscribed first, runs before PropertyChanged, so listeners see the view already
		/// attached.
		/// </summary>
		protected void RaiseViewChanged(IFWAbstractViewVM refOldValue, IFWAbstractViewVM refNewValue)
		{
			if (m_refViewChangedHandler != null)
			{
				m_refViewChangedHandler(this, new IFWPropertyChangedEventArgs<IFWAbstractViewVM>(refOldValue, refNewValue));
				NotifyPropertyChanged("View");
			}
		}
		#endregion

		#region TreeEvents

		/// <summary>
		/// Shared by all instances, routed through the tree in Cascading mode, and raised by
		/// ApplyTemplates with the context to update.
		/// </summary>
		public static IFWTreeEvent RequestTemplateContextUpdatingTreeEvent = new IFWTreeEvent("RequestTemplateContextUpdating", IFWRoutingMode.Cascading);

		public event IFWRequestTemplateContextUpdatingEventHandler RequestTemplateContextUpdating
		{
			add
			{
				AddTreeEventHandler(RequestTemplateContextUpdatingTreeEvent, value);
			}
			remove
			{
				RemoveTreeEventHandler(RequestTemplateContextUpdatingTreeEvent, value);
			}
		}

		/// <summary>
		/// Wraps the context in event arguments with this visual as source and routes them through
		/// RaiseEvent.
		/// </summary>
		protected void RaiseRequestTemplateContextUpdating(IFWTemplateContext context)
		{
			RaiseEvent(new IFWRequestTemplateContextUpdatingEventArgs(RequestTemplateContextUpdatingTreeEvent, this, context));
		}
		#endregion

		#region Events (.NET)
		private EventHandler m_refViewInfosInitializedHandler;

		public event EventHandler ViewInfosInitialized
		{
			add
			{
				m_refViewInfosInitializedHandler = (EventHandler)Delegate.Combine(m_refViewInfosInitializedHandler, value);
			}
			remove
			{
				m_refViewInfosInitializedHandler = (EventHandler)Delegate.Remove(m_refViewInfosInitializedHandler, value);
			}
		}

		/// <summary>
		/// Passes null as the event arguments, so handlers must not read them; visual children
		/// subscribed through HandleParentChanged reapply their templates when this is raised.
		/// </summary>
		protected void RaiseViewInfosInitialized()
		{
			if (m_refViewInfosInitializedHandler != null)
				m_refViewInfosInitializedHandler(this, null);
		}

		private EventHandler m_refRemoveTemporaryVisualRequestedHandler;

		public event EventHandler RemoveTemporaryVisualRequested
		{
			add
			{
				m_refRemoveTemporaryVisualRequestedHandler = (EventHandler)Delegate.Combine(m_refRemoveTemporaryVisualRequestedHandler, value);
			}
			remove
			{
				m_refRemoveTemporaryVisualRequestedHandler = (EventHandler)Delegate.Remove(m_refRemoveTemporaryVisualRequestedHandler, value);
			}
		}

		/// <summary>
		/// Unlike RaiseViewInfosInitialized, handlers receive a new empty EventArgs rather than
		/// null.
		/// </summary>
		protected void RaiseRemoveTemporaryVisualRequested()
		{
			if (m_refRemoveTemporaryVisualRequestedHandler != null)
				m_refRemoveTemporaryVisualRequestedHandler(this, new EventArgs());
		}
		#endregion
		#endregion

		# region Variables

		public DispatcherPriority Priority { get; set; }

		/// <summary>
		/// Outstanding reference counts; each matching flag is true while its count is above zero.
		/// </summary>
		protected int m_nDropTargetReferenceCount = 0;
		protected int m_nDraggableVisualReferenceCount = 0;

		/// <summary>
		/// Registered input hosts in registration order; the first entry is the one asked to handle
		/// input requests.
		/// </summary>
		protected List<IIFWInputHost> m_lstInputHosts = new List<IIFWInputHost>();

		#endregion

		#region Public methods
		/// <summary>
		/// Example: Reference, Reference, then Unreference leaves the count at 1 and IsDropTarget
		/// true; a second Unreference brings it to 0 and IsDropTarget false. The validator skips
		/// unchanged values, so for non-negative counts events fire only when the count moves
		/// between 0 and 1.
		/// </summary>
		public void ReferenceDropTarget()
		{
			m_nDropTargetReferenceCount++;
			IsDropTarget = m_nDropTargetReferenceCount > 0;
		}
		/// <summary>
		/// No lower bound is applied; an extra call takes the count below zero, and IsDropTarget
		/// stays false until enough Reference calls bring it above zero again.
		/// </summary>
		public void UnreferenceDropTarget()
		{
			m_nDropTargetReferenceCount--;
			IsDropTarget = m_nDropTargetReferenceCount > 0;
		}

		/// <summary>
		/// Same counting as the drop target pair, driving IsDraggableVisual through its
		/// validator-gated setter.
		/// </summary>
		public void ReferenceDraggableVisual()
		{
			m_nDraggableVisualReferenceCount++;
			IsDraggableVisual = m_nDraggableVisualReferenceCount > 0;
		}
		public void UnreferenceDraggableVisual()
		{
			m_nDraggableVisualReferenceCount--;
			IsDraggableVisual = m_nDraggableVisualReferenceCount > 0;
		}
		#endregion
	}
}
