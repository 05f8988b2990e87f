/*
 * Holds references to the X, Y, Angle, Width and Height arguments of a move, rotate and resize
 * animation action, so an edition overlay can bind to them. The constructor looks up each
 * reference once by argument name. Each is exposed through a property whose setter, on a real
 * change, runs a virtual hook, raises NotifyPropertyChanged and then raises a typed event carrying
 * the old and new values. Dispose clears every reference through the same setters, so listeners
 * are told that each argument went to null.
 */
using SellaNex.Composer.Common;
using SellaNex.MVVM.ViewModel;
using System.Linq;
using System.Windows;

namespace SellaNex.Composer.Extension.DotNet.EditionOverlays
{
	public class AnimatedMoveRotateResizeEditionOverlayInfos : AnimationEditionOverlayInfos
	{
		#region Members
		/// <summary>
		/// Backing fields. Each is null when the action has no argument with the matching name, and
		/// again after Dispose.
		/// </summary>
		protected DesignActionArgumentVM m_refXArgument;
		protected DesignActionArgumentVM m_refYArgument;
		protected DesignActionArgumentVM m_refAngleArgument;
		protected DesignActionArgumentVM m_refWidthArgument;
		protected DesignActionArgumentVM m_refHeightArgument;
		#endregion

		#region Properties
		#region XArgument
		public DesignActionArgumentVM XArgument
		{
			get { return m_refXArgument; }
			set
			{
				// Reference comparison: assigning the same argument object again does nothing, so
				// no hook, notification or event fires.
				DesignActionArgumentVM refOldValue = m_refXArgument;
				if (refOldValue != value)
				{
					m_refXArgument = value;
					// The hook runs after the field is updated and before listeners hear of it.
					// Overrides therefore see the new value and can adjust their state first.
					HandleXArgumentChanged(refOldValue, m_refXArgument);
					NotifyPropertyChanged("XArgument");
					// The typed event follows the generic property notification and carries both
					// the old and the new reference.
					RaiseXArgumentChanged(refOldValue, m_refXArgument);
				}
			}
		}

		public event IFWPropertyChangedEventHandler<DesignActionArgumentVM> XArgumentChanged;

		protected void RaiseXArgumentChanged(DesignActionArgumentVM refOldValue, DesignActionArgumentVM refNewValue)
		{
			// Copying the delegate to a local means a handler removed between the null check and
			// the call cannot cause a null invocation.
			IFWPropertyChangedEventHandler<DesignActionArgumentVM> refHandler = XArgumentChanged;
			if (refHandler != null)
				refHandler(this, new IFWPropertyChangedEventArgs<DesignActionArgumentVM>(refOldValue, refNewValue));
		}

		/// <summary>
		/// Returns true only when the requested reference differs from the current one. Overrides
		/// can narrow this.
		/// </summary>
		protected virtual bool ValidateXArgumentChange(DesignActionArgumentVM refOldValue, DesignActionArgumentVM refRequestedValue)
		{
			return refOldValue != refRequestedValue;
		}

		/// <summary>
		/// Empty by default. Derived classes override it to react to the new argument.
		/// </summary>
		protected virtual void HandleXArgumentChanged(DesignActionArgumentVM refOldValue, DesignActionArgumentVM refNewValue)
		{
		}
		#endregion

		#region YArgument
		public DesignActionArgumentVM YArgument
		{
			get { return m_refYArgument; }
			set
			{
				DesignActionArgumentVM refOldValue = m_refYArgument;
				if (refOldValue != value)
				{
					m_refYArgument = value;
					HandleYArgumentChanged(refOldValue, m_refYArgument);
					NotifyPropertyChanged("YArgument");
					RaiseYArgumentChanged(refOldValue, m_refYArgument);
				}
			}
		}

		public event IFWPropertyChangedEventHandler<DesignActionArgumentVM> YArgumentChanged;

		protected void RaiseYArgumentChanged(DesignActionArgumentVM refOldValue, DesignActionArgumentVM refNewValue)
		{
			IFWPropertyChangedEventHandler<DesignActionArgumentVM> refHandler = YArgumentChanged;
			if (refHandler != null)
				refHandler(this, new IFWPropertyChangedEventArgs<DesignActionArgumentVM>(refOldValue, refNewValue));
		}

		protected virtual bool ValidateYArgumentChange(DesignActionArgumentVM refOldValue, DesignActionArgumentVM refRequestedValue)
		{
			return refOldValue != refRequestedValue;
		}

		protected virtual void HandleYArgumentChanged(DesignActionArgumentVM refOldValue, DesignActionArgumentVM refNewValue)
		{
		}
		#endregion

		#region AngleArgument
		public DesignActionArgumentVM AngleArgument
		{
			get { return m_refAngleArgument; }
			set
			{
				DesignActionArgumentVM refOldValue = m_refAngleArgument;
				if (refOldValue != value)
				{
					m_refAngleArgument = value;
					HandleAngleArgumentChanged(refOldValue, m_refAngleArgument);
					NotifyPropertyChanged("AngleArgument");
					RaiseAngleArgumentChanged(refOldValue, m_refAngleArgument);
				}
			}
		}

		public event IFWPropertyChangedEventHandler<DesignActionArgumentVM> AngleArgumentChanged;

		protected void RaiseAngleArgumentChanged(DesignActionArgumentVM refOldValue, DesignActionArgumentVM refNewValue)
		{
			IFWPropertyChangedEventHandler<DesignActionArgumentVM> refHandler = AngleArgumentChanged;
			if (refHandler != null)
				refHandler(this, new IFWPropertyChangedEventArgs<DesignActionArgumentVM>(refOldValue, refNewValue));
		}

		protected virtual bool ValidateAngleArgumentChange(DesignActionArgumentVM refOldValue, DesignActionArgumentVM refRequestedValue)
		{
			return refOldValue != refRequestedValue;
		}

		protected virtual void HandleAngleArgumentChanged(DesignActionArgumentVM refOldValue, DesignActionArgumentVM refNewValue)
		{
		}
		#endregion

		#region WidthArgument
		public DesignActionArgumentVM WidthArgument
		{
			get { return m_refWidthArgument; }
			set
			{
				DesignActionArgumentVM refOldValue = m_refWidthArgument;
				if (refOldValue != value)
				{
					// Width and Height follow the same order: field, hook, property notification,
					// then typed event.
					m_refWidthArgument = value;
					HandleWidthArgumentChanged(refOldValue, m_refWidthArgument);
					NotifyPropertyChanged("WidthArgument");
					RaiseWidthArgumentChanged(refOldValue, m_refWidthArgument);
				}
			}
		}

		public event IFWPropertyChangedEventHandler<DesignActionArgumentVM> WidthArgumentChanged;

		protected void RaiseWidthArgumentChanged(DesignActionArgumentVM refOldValue, DesignActionArgumentVM refNewValue)
		{
			IFWPropertyChangedEventHandler<DesignActionArgumentVM> refHandler = WidthArgumentChanged;
			if (refHandler != null)
				refHandler(this, new IFWPropertyChangedEventArgs<DesignActionArgumentVM>(refOldValue, refNewValue));
		}

		protected virtual bool ValidateWidthArgumentChange(DesignActionArgumentVM refOldValue, DesignActionArgumentVM refRequestedValue)
		{
			return refOldValue != refRequestedValue;
		}

		protected virtual void HandleWidthArgumentChanged(DesignActionArgumentVM refOldValue, DesignActionArgumentVM refNewValue)
		{
		}
		#endregion

		#region HeightArgument
		public DesignActionArgumentVM HeightArgument
		{
			get { return m_refHeightArgument; }
			set
			{
				DesignActionArgumentVM refOldValue = m_refHeightArgument;
				if (refOldValue != value)
				{
					m_refHeightArgument = value;
					HandleHeightArgumentChanged(refOldValue, m_refHeightArgument);
					// Because the field is set first, handlers of HeightArgumentChanged see the
					// new reference already in place.
					NotifyPropertyChanged("HeightArgument");
					RaiseHeightArgumentChanged(refOldValue, m_refHeightArgument);
				}
			}
		}

		public event IFWPropertyChangedEventHandler<DesignActionArgumentVM> HeightArgumentChanged;

		protected void RaiseHeightArgumentChanged(DesignActionArgumentVM refOldValue, DesignActionArgumentVM refNewValue)
		{
			IFWPropertyChangedEventHandler<DesignActionArgumentVM> refHandler = HeightArgumentChanged;
			if (refHandler != null)
				refHandler(this, new IFWPropertyChangedEventArgs<DesignActionArgumentVM>(refOldValue, refNewValue));
		}

		protected virtual bool ValidateHeightArgumentChange(DesignActionArgumentVM refOldValue, DesignActionArgumentVM refRequestedValue)
		{
			return refOldValue != refRequestedValue;
		}

		protected virtual void HandleHeightArgumentChanged(DesignActionArgumentVM refOldValue, DesignActionArgumentVM refNewValue)
		{
		}
		#endregion
		#endregion

		#region Constructor
		public AnimatedMoveRotateResizeEditionOverlayInfos(DesignActionVM refAction)
		{
			// FirstOrDefault takes the first argument with this exact name, or null if there is
			// none. Assigning through the setter calls the virtual Handle hooks, so a derived
			// override runs before the derived constructor body.
			XArgument = refAction.Arguments.Where(item => item.Definition.Name == "X").FirstOrDefault();
			YArgument = refAction.Arguments.Where(item => item.Definition.Name == "Y").FirstOrDefault();
			AngleArgument = refAction.Arguments.Where(item => item.Definition.Name == "Angle").FirstOrDefault();
			WidthArgument = refAction.Arguments.Where(item => item.Definition.Name == "Width").FirstOrDefault();
			// Names must match the action definition exactly. A mismatch leaves that property null
			// rather than failing.
			HeightArgument = refAction.Arguments.Where(item => item.Definition.Name == "Height").FirstOrDefault();
		}
		#endregion

		#region Public Methods
		public override void Dispose()
		{
			// Base cleanup runs first. The arguments are then cleared one by one, each raising its
			// change notification and event with a null new value while subscribers may still be
			// attached.
			base.Dispose();

			XArgument = null;
			YArgument = null;
			AngleArgument = null;
			WidthArgument = null;
			HeightArgument = null;
		}
		#endregion
	}
}
