/*
 * A base view-model for visuals that can be placed inside a container. It holds three properties:
 * a container view-model, a desired container variation type and a desired container style name.
 * Each setter stores the value, runs an overridable handler, then raises PropertyChanged and
 * finally its own typed change event. Swapping the container detaches and releases the old one,
 * then references, binds and attaches the new one, and a container part that is an input host is
 * registered or unregistered alongside. The container's on-screen flag follows whether a visual
 * control is present, and Dispose clears the container before base disposal.
 */
namespace SellaNex.Assets.Visuals
{
	using SellaNex.Attributes;
	using SellaNex.ServicesLocator.Interfaces.Logger;
	using SellaNex.Assets.Containers;
	using SellaNex.Assets.Containers.Variations;
	using SellaNex.Helpers;
	using SellaNex.MVVM.ViewModel;
	using SellaNex.Assets.Composites;
	using SellaNex.Assets.Common;
	using SellaNex.Assets.Inputs;
	using System;

	public abstract class IFWContainableVisualVM : IFWVisualVM, IIFWContainerComposite
	{
		#region properties ContainerInterface
		/// <summary>
		/// Writing this field directly skips the bind/unbind work in
		/// HandleContainerInterfaceChanged and all change notifications.
		/// </summary>
		protected IFWContainerVM m_refContainerInterface;
		
		[IFWEditableAttribute(true)]
		[System.ComponentModel.Browsable(true)]
		[System.ComponentModel.Category("Container Interface|Container Interface")]
		[IFWShowHeader(false)]
		public virtual IFWContainerVM ContainerInterface
		{
			get { return m_refContainerInterface; }
			set
			{
				IFWContainerVM refOldValue = m_refContainerInterface;
				// Assigning the instance already held does nothing, so the container never
				// receives a second AddReference or bind.
				if (refOldValue != value)
				{
					// The field is updated before the handler runs, so code reached from the
					// handler already sees the new container through the property.
					m_refContainerInterface = value;
					// Handle process
					this.HandleContainerInterfaceChanged(refOldValue, m_refContainerInterface);
					// Notify
					this.NotifyPropertyChanged("ContainerInterface");
					this.RaiseContainerInterfaceChanged(refOldValue, m_refContainerInterface);
				}
			}
		}
		/// <summary>
		/// Private delegate behind explicit add/remove accessors; the Raise method checks it for
		/// null so raising with no subscribers is a no-op.
		/// </summary>
		private IFWPropertyChangedEventHandler<IFWContainerVM> ContainerInterfaceChangedEvent;
		public event IFWPropertyChangedEventHandler<IFWContainerVM> ContainerInterfaceChanged
		{ add { this.ContainerInterfaceChangedEvent += value; } remove { this.ContainerInterfaceChangedEvent -= value; } }
		protected void RaiseContainerInterfaceChanged(IFWContainerVM refOldValue, IFWContainerVM refNewValue)
		{
			if (this.ContainerInterfaceChangedEvent != null)
				this.ContainerInterfaceChangedEvent(this, new IFWPropertyChangedEventArgs<IFWContainerVM>(refOldValue, refNewValue));
		}
		#endregion

		#region properties DesiredContainerVariation
		protected IFWContainableVisualVM() : base() { }

		protected Type m_refDesiredContainerVariation;

		[System.ComponentModel.Browsable(true)]
		[IFWEditableAttribute(true)]
		[IFWShowHeader(false)]
		[System.ComponentModel.Category("Desired container variation|Desired container variation")]
		public virtual Type DesiredContainerVariation
		{
			get { return m_refDesiredContainerVariation; }
			set
			{
				Type refOldValue = m_refDesiredContainerVariation;
				// Unlike the other setters, this change goes through validation, which rejects an
				// unchanged type as well as a type not inheriting IIFWContainerVariation; for
				// example, assigning typeof(string) logs a warning and keeps the old value.
				if (this.ValidateDesiredContainerVariationChanged(refOldValue, value))
				{
					m_refDesiredContainerVariation = value;
					// Handle process
					this.HandleDesiredContainerVariationChanged(refOldValue, m_refDesiredContainerVariation);
					// Notify
					this.NotifyPropertyChanged("DesiredContainerVariation");
					this.RaiseDesiredContainerVariationChanged(refOldValue, m_refDesiredContainerVariation);
				}
			}
		}
		private IFWPropertyChangedEventHandler<Type> DesiredContainerVariationChangedEvent;
		public event IFWPropertyChangedEventHandler<Type> DesiredContainerVariationChanged
		{ add { this.DesiredContainerVariationChangedEvent += value; } remove { this.DesiredContainerVariationChangedEvent -= value; } }
		protected void RaiseDesiredContainerVariationChanged(Type refOldValue, Type refNewValue)
		{
			if (this.DesiredContainerVariationChangedEvent != null)
				this.DesiredContainerVariationChangedEvent(this, new IFWPropertyChangedEventArgs<Type>(refOldValue, refNewValue));
		}
		#endregion

		#region properties DesiredContainerStyle
		[IFWShowHeader(false)]
		[System.ComponentModel.Browsable(true)]
		[System.ComponentModel.Category("Desired container style name|Desired container style name")]
		[IFWEditable(true)]
		public virtual string DesiredContainerStyle
		{
			get { return m_refDesiredContainerStyle; }
			set
			{
				string refOldValue = m_refDesiredContainerStyle;
				if (refOldValue != value)
				{
					m_refDesiredContainerStyle = value;
					// Handle process
					this.HandleDesiredContainerStyleChanged(refOldValue, m_refDesiredContainerStyle);
					// Notify
					this.NotifyPropertyChanged("DesiredContainerStyle");
					this.RaiseDesiredContainerStyleChanged(refOldValue, m_refDesiredContainerStyle);
				}
			}
		}
		private IFWPropertyChangedEventHandler<string> DesiredContainerStyleChangedEvent;
		/// <summary>
		/// Subscribers must use this event name, which differs from the property name
		/// DesiredContainerStyle.
		/// </summary>
		public event IFWPropertyChangedEventHandler<string> DesiredContainerStyleNameChanged
		{ add { this.DesiredContainerStyleChangedEvent += value; } remove { this.DesiredContainerStyleChangedEvent -= value; } }
		protected void RaiseDesiredContainerStyleChanged(string refOldValue, string refNewValue)
		{
			if (this.DesiredContainerStyleChangedEvent != null)
				this.DesiredContainerStyleChangedEvent(this, new IFWPropertyChangedEventArgs<String>(refOldValue, refNewValue));
		}
		protected string m_refDesiredContainerStyle;
		#endregion

		#region methods inherited of IIFWGraphicalComposite
		protected override void BindToPart(IFWCompositePartTypes ePart, IFWAbstractLibraryItem refLibraryItem)
		{
			base.BindToPart(ePart, refLibraryItem);

			// After base binding, a Container part that also implements IIFWInputHost is
			// registered as an input host; other parts are handled by base only.
			if (ePart == IFWCompositePartTypes.Container && refLibraryItem is IIFWInputHost)
				this.RegisterInputHostPart(refLibraryItem as IIFWInputHost);
		}
		public override void UnbindFromPart(IFWCompositePartTypes ePart, IFWAbstractLibraryItem refLibraryItem)
		{
			base.UnbindFromPart(ePart, refLibraryItem);

			// Mirrors BindToPart, unregistering the input host after base unbinding.
			if (ePart == IFWCompositePartTypes.Container && refLibraryItem is IIFWInputHost)
				this.UnregisterInputHostPart(refLibraryItem as IIFWInputHost);
		}

		protected override void HandleVisualControlChanged(SellaNex.Assets.Controls.IIFWVisualControl refOldValue, SellaNex.Assets.Controls.IIFWVisualControl refNewValue)
		{
			base.HandleVisualControlChanged(refOldValue, refNewValue);

			// If ContainerInterface is defined, set onscreen state
			if (ContainerInterface != null)
				ContainerInterface.IsOnScreen = refNewValue != null;
		}

		/// <summary>
		/// Link or unlink between the container background and the visual.
		/// If the new value is null unlink the container background
		/// </summary>
		/// <param name="refOldValue">Old container background</param>
		/// <param name="refNewValue">New container background</param>
		protected virtual void HandleContainerInterfaceChanged(IFWContainerVM refOldValue, IFWContainerVM refNewValue)
		{
			// Unbind old value
			if (refOldValue != null)
			{
				// Detach order: mark off-screen, unbind (which also unregisters an input host),
				// clear its Visual, and only then call RemoveReference, so the old container is
				// released after it is fully detached.
				refOldValue.IsOnScreen = false;				
				
				// Unbind from old value
				this.UnbindFromPart(IFWCompositePartTypes.Container, refOldValue);
				
				// Clear visual
				refOldValue.Visual = null;

				// Release old reference
				refOldValue.RemoveReference();
			}

			// Bind new value
			if (refNewValue != null)
			{
				// Set reference
				refNewValue.AddReference();

				// Define onscreen state
				refNewValue.IsOnScreen = this.VisualControl != null;
				
				// Bind to new value
				this.BindToPart(IFWCompositePartTypes.Container, refNewValue);

				// Set visual
				refNewValue.Visual = this;
			}
		}

		/// <summary>
		/// Returns true only when the type actually changes and the new type inherits
		/// IIFWContainerVariation; an unchanged type returns false without logging.
		/// </summary>
		protected bool ValidateDesiredContainerVariationChanged(Type typOldValue, Type typNewValue)
		{
			if (typOldValue != typNewValue)
			{
				if (IFWTypeHelper.IsInheritingType(typNewValue, typeof(IIFWContainerVariation)))
					return true;
				else
				{
					// Falls back to "[Not named]" when Name is null so the warning still
					// identifies the case.
					IFWLoggerHelper.WriteWarningEntry(ServicesLocator, "Component " + (this.Name ?? "[Not named]") + " : An invalid container variation has been set !", IFWLogPriority.Medium);
					return false;
				}
			}
			return false;
		}
		/// <summary>
		/// Empty hooks for subclasses, called after the field is updated and before PropertyChanged
		/// and the typed event fire.
		/// </summary>
		protected virtual void HandleDesiredContainerVariationChanged(Type refOldValue, Type refNewValue) { }
		protected virtual void HandleDesiredContainerStyleChanged(string strOldValue, string strNewValue) { }
		#endregion

		#region methods inherited of IIFWVisualContainerProxy
		/// <summary>
		/// Delegates to the container when one is set; with no container it returns Int32.MaxValue.
		/// </summary>
		public int EvaluateControlCreationPriority()
		{
			if (ContainerInterface != null)
				return ContainerInterface.EvaluateControlCreationPriority();
			else
				return Int32.MaxValue;
		}
		#endregion

		public override void Dispose()
		{
			// Assigning null goes through the setter, so the container is detached, released and
			// the change events raised before base disposal.
			this.ContainerInterface = null;
			base.Dispose();
		}
	}
}
