/*
 * Wraps a pushpin model in a view model that copies its GUID, label, description and image file
 * into notifying properties, and in the generic layer also its position. Assigning Model drives
 * everything: HandleModelChanged unhooks the old model's change events, hooks the new model's, and
 * copies each value across. After that, each change on the model re-runs the matching Update
 * method. Every property setter follows one order: store the field, call its virtual Handle hook,
 * send NotifyPropertyChanged, then raise its typed changed event with the old and new values.
 * Requests from the tree to display or hide labels toggle IsLabelDisplayed, and Dispose clears
 * Position and then Model, so model subscriptions and position references are released.
 */
using System;
using System.Collections.Generic;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.Maps.Model;
using SellaNex.Maps.Model.Position;
using SellaNex.Maps.ViewModel.Events;

namespace SellaNex.Maps.ViewModel
{
	public abstract class IFWAbstractPushpinVM : IFWAbstractLayerItemVM, IIFWPushpinVM
	{
		#region IIFWPushpinVM.Model

		/// <summary>
		/// Backing field for Model; assigning it directly would skip the subscription wiring done
		/// in HandleModelChanged.
		/// </summary>
		protected IFWPushpinModel m_refModel;
		public IFWPushpinModel Model
		{
			get
			{
				return m_refModel;
			}
			set
			{
				// The old value is kept so the hook and the event get both sides. Reference
				// equality decides a change, so a different model object that compares equal still
				// rewires everything.
				IFWPushpinModel refOldValue = m_refModel;
				if (!ReferenceEquals(m_refModel, value))
				{
					m_refModel = value;
					// The hook runs before NotifyPropertyChanged and ModelChanged, so listeners of
					// either already see the GUID, label, description and image file copied from
					// the new model.
					HandleModelChanged(refOldValue, m_refModel);
					this.NotifyPropertyChanged("Model");
					RaiseModelChanged(refOldValue, m_refModel);
				}
			}
		}

		private IFWPropertyChangedEventHandler<IFWPushpinModel> m_eModelChanged;
		public event IFWPropertyChangedEventHandler<IFWPushpinModel> ModelChanged
		{
			add
			{
				// Lock-free add: the list is combined from a snapshot and stored only if the field
				// still holds that snapshot. If another thread changed it in between,
				// CompareExchange returns the newer list and the loop retries with it. Every event
				// in this file uses this same pattern.
				IFWPropertyChangedEventHandler<IFWPushpinModel> eOldHandler = m_eModelChanged;
				IFWPropertyChangedEventHandler<IFWPushpinModel> eNewHandler;
				do
				{
					eNewHandler = eOldHandler;
					eOldHandler = System.Threading.Interlocked.CompareExchange<IFWPropertyChangedEventHandler<IFWPushpinModel>>(ref m_eModelChanged, (IFWPropertyChangedEventHandler<IFWPushpinModel>)System.Delegate.Combine(eNewHandler, value), eNewHandler);
				} while (eOldHandler != eNewHandler);
			}
			remove
			{
				// Same retry loop as add, using Delegate.Remove; removing a handler that was never
				// added leaves the list as it was.
				IFWPropertyChangedEventHandler<IFWPushpinModel> eOldHandler = m_eModelChanged;
				IFWPropertyChangedEventHandler<IFWPushpinModel> eNewHandler;
				do
				{
					eNewHandler = eOldHandler;
					eOldHandler = System.Threading.Interlocked.CompareExchange<IFWPropertyChangedEventHandler<IFWPushpinModel>>(ref m_eModelChanged, (IFWPropertyChangedEventHandler<IFWPushpinModel>)System.Delegate.Remove(eNewHandler, value), eNewHandler);
				} while (eOldHandler != eNewHandler);
			}
		}

		protected void RaiseModelChanged(IFWPushpinModel refOldValue, IFWPushpinModel refNewValue)
		{
			// Does nothing when there are no subscribers; handlers receive this view model as
			// sender, along with the old and new values.
			if (m_eModelChanged != null)
			{
				m_eModelChanged(this, new IFWPropertyChangedEventArgs<IFWPushpinModel>(refOldValue, refNewValue));
			}
		}

		#endregion

		#region IIFWPushpinVM.GUID

		protected string m_refGUID;
		public string GUID
		{
			get
			{
				return m_refGUID;
			}
			set
			{
				string refOldValue = m_refGUID;
				// String != compares contents, so setting an equal string held in another instance
				// raises nothing.
				if (m_refGUID != value)
				{
					m_refGUID = value;
					HandleGUIDChanged(refOldValue, m_refGUID);
					this.NotifyPropertyChanged("GUID");
					RaiseGUIDChanged(refOldValue, m_refGUID);
				}
			}
		}

		private IFWPropertyChangedEventHandler<string> m_eGUIDChanged;
		public event IFWPropertyChangedEventHandler<string> GUIDChanged
		{
			add
			{
				IFWPropertyChangedEventHandler<string> eOldHandler = m_eGUIDChanged;
				IFWPropertyChangedEventHandler<string> eNewHandler;
				do
				{
					eNewHandler = eOldHandler;
					eOldHandler = System.Threading.Interlocked.CompareExchange<IFWPropertyChangedEventHandler<string>>(ref m_eGUIDChanged, (IFWPropertyChangedEventHandler<string>)System.Delegate.Combine(eNewHandler, value), eNewHandler);
				} while (eOldHandler != eNewHandler);
			}
			remove
			{
				IFWPropertyChangedEventHandler<string> eOldHandler = m_eGUIDChanged;
				IFWPropertyChangedEventHandler<string> eNewHandler;
				do
				{
					eNewHandler = eOldHandler;
					eOldHandler = System.Threading.Interlocked.CompareExchange<IFWPropertyChangedEventHandler<string>>(ref m_eGUIDChanged, (IFWPropertyChangedEventHandler<string>)System.Delegate.Remove(eNewHandler, value), eNewHandler);
				} while (eOldHandler != eNewHandler);
			}
		}

		protected void RaiseGUIDChanged(string refOldValue, string refNewValue)
		{
			if (m_eGUIDChanged != null)
			{
				m_eGUIDChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
			}
		}

		#endregion

		#region IIFWPushpinVM.Label

		protected string m_refLabel;
		public string Label
		{
			get
			{
				return m_refLabel;
			}
			set
			{
				string refOldValue = m_refLabel;
				if (m_refLabel != value)
				{
					m_refLabel = value;
					HandleLabelChanged(refOldValue, m_refLabel);
					this.NotifyPropertyChanged("Label");
					RaiseLabelChanged(refOldValue, m_refLabel);
				}
			}
		}

		private IFWPropertyChangedEventHandler<string> m_eLabelChanged;
		public event IFWPropertyChangedEventHandler<string> LabelChanged
		{
			add
			{
				IFWPropertyChangedEventHandler<string> eOldHandler = m_eLabelChanged;
				IFWPropertyChangedEventHandler<string> eNewHandler;
				do
				{
					eNewHandler = eOldHandler;
					eOldHandler = System.Threading.Interlocked.CompareExchange<IFWPropertyChangedEventHandler<string>>(ref m_eLabelChanged, (IFWPropertyChangedEventHandler<string>)System.Delegate.Combine(eNewHandler, value), eNewHandler);
				} while (eOldHandler != eNewHandler);
			}
			remove
			{
				IFWPropertyChangedEventHandler<string> eOldHandler = m_eLabelChanged;
				IFWPropertyChangedEventHandler<string> eNewHandler;
				do
				{
					eNewHandler = eOldHandler;
					eOldHandler = System.Threading.Interlocked.CompareExchange<IFWPropertyChangedEventHandler<string>>(ref m_eLabelChanged, (IFWPropertyChangedEventHandler<string>)System.Delegate.Remove(eNewHandler, value), eNewHandler);
				} while (eOldHandler != eNewHandler);
			}
		}

		protected void RaiseLabelChanged(string refOldValue, string refNewValue)
		{
			if (m_eLabelChanged != null)
			{
				m_eLabelChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
			}
		}

		#endregion

		#region IIFWPushpinVM.IsLabelDisplayed

		protected bool m_refIsLabelDisplayed = false;
		public bool IsLabelDisplayed
		{
			get
			{
				return m_refIsLabelDisplayed;
			}
			set
			{
				bool refOldValue = m_refIsLabelDisplayed;
				// Unlike the other setters, the change test here is the virtual
				// ValidateIsLabelDisplayedChange, so a subclass can refuse or force an update; the
				// default accepts only a differing value.
				if (ValidateIsLabelDisplayedChange(refOldValue, value))
				{
					m_refIsLabelDisplayed = value;
					HandleIsLabelDisplayedChanged(refOldValue, m_refIsLabelDisplayed);
					this.NotifyPropertyChanged("IsLabelDisplayed");
					RaiseIsLabelDisplayedChanged(refOldValue, m_refIsLabelDisplayed);
				}
			}
		}

		private IFWPropertyChangedEventHandler<bool> m_eIsLabelDisplayedChanged;
		public event IFWPropertyChangedEventHandler<bool> IsLabelDisplayedChanged
		{
			add
			{
				IFWPropertyChangedEventHandler<bool> eOldHandler = m_eIsLabelDisplayedChanged;
				IFWPropertyChangedEventHandler<bool> eNewHandler;
				do
				{
					eNewHandler = eOldHandler;
					eOldHandler = System.Threading.Interlocked.CompareExchange<IFWPropertyChangedEventHandler<bool>>(ref m_eIsLabelDisplayedChanged, (IFWPropertyChangedEventHandler<bool>)System.Delegate.Combine(eNewHandler, value), eNewHandler);
				} while (eOldHandler != eNewHandler);
			}
			remove
			{
				IFWPropertyChangedEventHandler<bool> eOldHandler = m_eIsLabelDisplayedChanged;
				IFWPropertyChangedEventHandler<bool> eNewHandler;
				do
				{
					eNewHandler = eOldHandler;
					eOldHandler = System.Threading.Interlocked.CompareExchange<IFWPropertyChangedEventHandler<bool>>(ref m_eIsLabelDisplayedChanged, (IFWPropertyChangedEventHandler<bool>)System.Delegate.Remove(eNewHandler, value), eNewHandler);
				} while (eOldHandler != eNewHandler);
			}
		}

		protected void RaiseIsLabelDisplayedChanged(bool refOldValue, bool refNewValue)
		{
			if (m_eIsLabelDisplayedChanged != null)
			{
				m_eIsLabelDisplayedChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
			}
		}

		protected virtual bool ValidateIsLabelDisplayedChange(bool refOldValue, bool refRequestedValue)
		{
			return refOldValue != refRequestedValue;
		}

		protected virtual void HandleIsLabelDisplayedChanged(bool refOldValue, bool refNewValue)
		{
		}

		#endregion

		#region IIFWPushpinVM.Description

		protected string m_refDescription;
		public string Description
		{
			get
			{
				return m_refDescription;
			}
			set
			{
				string refOldValue = m_refDescription;
				if (m_refDescription != value)
				{
					m_refDescription = value;
					HandleDescriptionChanged(refOldValue, m_refDescription);
					this.NotifyPropertyChanged("Description");
					RaiseDescriptionChanged(refOldValue, m_refDescription);
				}
			}
		}

		private IFWPropertyChangedEventHandler<string> m_eDescriptionChanged;
		public event IFWPropertyChangedEventHandler<string> DescriptionChanged
		{
			add
			{
				IFWPropertyChangedEventHandler<string> eOldHandler = m_eDescriptionChanged;
				IFWPropertyChangedEventHandler<string> eNewHandler;
				do
				{
					eNewHandler = eOldHandler;
					eOldHandler = System.Threading.Interlocked.CompareExchange<IFWPropertyChangedEventHandler<string>>(ref m_eDescriptionChanged, (IFWPropertyChangedEventHandler<string>)System.Delegate.Combine(eNewHandler, value), eNewHandler);
				} while (eOldHandler != eNewHandler);
			}
			remove
			{
				IFWPropertyChangedEventHandler<string> eOldHandler = m_eDescriptionChanged;
				IFWPropertyChangedEventHandler<string> eNewHandler;
				do
				{
					eNewHandler = eOldHandler;
					eOldHandler = System.Threading.Interlocked.CompareExchange<IFWPropertyChangedEventHandler<string>>(ref m_eDescriptionChanged, (IFWPropertyChangedEventHandler<string>)System.Delegate.Remove(eNewHandler, value), eNewHandler);
				} while (eOldHandler != eNewHandler);
			}
		}

		protected void RaiseDescriptionChanged(string refOldValue, string refNewValue)
		{
			if (m_eDescriptionChanged != null)
			{
				m_eDescriptionChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
			}
		}

		#endregion

		#region IIFWPushpinVM.ImageFile

		protected Uri m_refImageFile;
		public Uri ImageFile
		{
			get
			{
				return m_refImageFile;
			}
			set
			{
				Uri refOldValue = m_refImageFile;
				// Uri overloads != to compare by value, so an equal new Uri, such as the one
				// UpdateImageFile builds on each call, raises nothing.
				if (m_refImageFile != value)
				{
					m_refImageFile = value;
					HandleImageFileChanged(refOldValue, m_refImageFile);
					this.NotifyPropertyChanged("ImageFile");
					RaiseImageFileChanged(refOldValue, m_refImageFile);
				}
			}
		}

		private IFWPropertyChangedEventHandler<Uri> m_eImageFileChanged;
		public event IFWPropertyChangedEventHandler<Uri> ImageFileChanged
		{
			add
			{
				IFWPropertyChangedEventHandler<Uri> eOldHandler = m_eImageFileChanged;
				IFWPropertyChangedEventHandler<Uri> eNewHandler;
				do
				{
					eNewHandler = eOldHandler;
					eOldHandler = System.Threading.Interlocked.CompareExchange<IFWPropertyChangedEventHandler<Uri>>(ref m_eImageFileChanged, (IFWPropertyChangedEventHandler<Uri>)System.Delegate.Combine(eNewHandler, value), eNewHandler);
				} while (eOldHandler != eNewHandler);
			}
			remove
			{
				IFWPropertyChangedEventHandler<Uri> eOldHandler = m_eImageFileChanged;
				IFWPropertyChangedEventHandler<Uri> eNewHandler;
				do
				{
					eNewHandler = eOldHandler;
					eOldHandler = System.Threading.Interlocked.CompareExchange<IFWPropertyChangedEventHandler<Uri>>(ref m_eImageFileChanged, (IFWPropertyChangedEventHandler<Uri>)System.Delegate.Remove(eNewHandler, value), eNewHandler);
				} while (eOldHandler != eNewHandler);
			}
		}

		protected void RaiseImageFileChanged(Uri refOldValue, Uri refNewValue)
		{
			if (m_eImageFileChanged != null)
			{
				m_eImageFileChanged(this, new IFWPropertyChangedEventArgs<Uri>(refOldValue, refNewValue));
			}
		}

		#endregion

		/// <summary>
		/// Assigning Model here runs HandleModelChanged, and through it virtual overrides such as
		/// UpdatePosition, from this base constructor before any derived constructor body. A null
		/// model changes nothing, because the field already holds null, so no values are copied.
		/// </summary>
		protected IFWAbstractPushpinVM(IFWPushpinModel refPushpinModel)
			: base()
		{
			Model = refPushpinModel;
		}

		#region Event handling

		/// <summary>
		/// Handler for the model's GUIDChanged; it rereads the value from Model and ignores args.
		/// </summary>
		protected void OnModelNameChanged(object sender, IFWPropertyChangedEventArgs<string> args)
		{
			UpdateGUID();
		}

		protected void OnModelLabelChanged(object sender, IFWPropertyChangedEventArgs<string> args)
		{
			UpdateLabel();
		}

		protected void OnModelDescriptionChanged(object sender, IFWPropertyChangedEventArgs<string> args)
		{
			UpdateDescription();
		}

		/// <summary>
		/// The model's image file is a string, so UpdateImageFile parses the new value into a Uri
		/// again.
		/// </summary>
		protected void OnModelImageFileChanged(object sender, IFWPropertyChangedEventArgs<string> args)
		{
			UpdateImageFile();
		}

		/// <summary>
		/// The base handler runs first, then the label is shown. The IsLabelDisplayed setter skips
		/// this when the label is already shown, unless a subclass overrides the validation.
		/// </summary>
		protected override void OnDisplayLabelsRequested(IFWTreeViewModel refSource, IFWTreeEventArgs refArgs)
		{
			base.OnDisplayLabelsRequested(refSource, refArgs);
			IsLabelDisplayed = true;
		}

		protected override void OnHideLabelsRequested(IFWTreeViewModel refSource, IFWTreeEventArgs refArgs)
		{
			base.OnHideLabelsRequested(refSource, refArgs);
			IsLabelDisplayed = false;
		}

		#endregion

		#region Protected methods

		/// <summary>
		/// Removal uses new delegate instances. This works because delegates compare equal by
		/// target and method, so the ones added earlier for this object are found. Both hooking
		/// steps are skipped for null, and that is how Dispose detaches a model.
		/// </summary>
		protected virtual void HandleModelChanged(IFWPushpinModel refOldValue, IFWPushpinModel refNewValue)
		{
			if (refOldValue != null)
			{
				refOldValue.GUIDChanged -= new IFWPropertyChangedEventHandler<string>(OnModelNameChanged);
				refOldValue.LabelChanged -= new IFWPropertyChangedEventHandler<string>(OnModelLabelChanged);
				refOldValue.DescriptionChanged -= new IFWPropertyChangedEventHandler<string>(OnModelDescriptionChanged);
				refOldValue.ImageFileChanged -= new IFWPropertyChangedEventHandler<string>(OnModelImageFileChanged);
			}

			if (refNewValue != null)
			{
				refNewValue.GUIDChanged += new IFWPropertyChangedEventHandler<string>(OnModelNameChanged);
				refNewValue.LabelChanged += new IFWPropertyChangedEventHandler<string>(OnModelLabelChanged);
				refNewValue.DescriptionChanged += new IFWPropertyChangedEventHandler<string>(OnModelDescriptionChanged);
				refNewValue.ImageFileChanged += new IFWPropertyChangedEventHandler<string>(OnModelImageFileChanged);
			}

			// The copies run after the new model is hooked, so values are current from the start.
			// With a null model each Update method returns early, which leaves the last copied
			// values in place.
			UpdateGUID();
			UpdateLabel();
			UpdateDescription();
			UpdateImageFile();
		}

		protected virtual void HandleGUIDChanged(string refOldValue, string refNewValue)
		{
		}

		protected virtual void HandleLabelChanged(string refOldValue, string refNewValue)
		{
		}

		protected virtual void HandleDescriptionChanged(string refOldValue, string refNewValue)
		{
		}

		protected virtual void HandleImageFileChanged(Uri refOldValue, Uri refNewValue)
		{
		}

		#endregion

		#region Utilities
		
		/// <summary>
		/// Copies only when a model is set; the GUID setter then notifies only if the text differs.
		/// </summary>
		protected void UpdateGUID()
		{
			if (Model != null)
			{
				GUID = Model.GUID;
			}
		}

		protected void UpdateLabel()
		{
			if (Model != null)
			{
				Label = Model.Label;
			}
		}

		protected void UpdateDescription()
		{
			if (Model != null)
			{
				Description = Model.Description;
			}
		}

		protected void UpdateImageFile()
		{
			// A null or empty image file on the model leaves ImageFile as it was; this method
			// never clears it.
			if (Model != null && !String.IsNullOrEmpty(Model.ImageFile))
			{
				// The try also covers the ImageFile setter, so an exception from its hook or its
				// subscribers is swallowed along with parse errors.
				try
				{
					Uri refUri;
					// RelativeOrAbsolute accepts both forms; a string that forms no Uri at all
					// leaves ImageFile unchanged.
					bool bIsWellFormedUriString = Uri.TryCreate(Model.ImageFile, UriKind.RelativeOrAbsolute, out refUri);

					if (bIsWellFormedUriString)
					{
						if (refUri.IsAbsoluteUri)
						{
							ImageFile = refUri;
						}
						else
						{
							if (!String.IsNullOrEmpty(Model.MapDataFileName))
							{
								ImageFile = new Uri(new Uri(Model.MapDataFileName, UriKind.Absolute), refUri);
							}
						}
                    }
				}
				catch (Exception)
				{
				}
			}
		}

		#endregion

		#region IIFWDisposable

		/// <summary>
		/// Setting Model to null unhooks the model's events and keeps the copied values; the base
		/// cleanup runs after that.
		/// </summary>
		public override void Dispose()
		{
			Model = null;
			base.Dispose();
		}

		#endregion
	}

	/// <summary>
	/// Adds a typed Position to the pushpin view model. The abstract UpdatePosition fills it
	/// whenever the model or its position changes.
	/// </summary>
	public abstract class IFWAbstractPushpinVM<T> : IFWAbstractPushpinVM, IIFWPushpinVM<T>
		where T : class, IIFWPositionVM
	{
		#region IIFWPushpinVM<T>.Position

		protected T m_refPosition;
		public T Position
		{
			get
			{
				return m_refPosition;
			}
			set
			{
				// Reference equality again: any new position object, even one wrapping the same
				// model position, counts as a change.
				T refOldValue = m_refPosition;
				if (!ReferenceEquals(m_refPosition, value))
				{
					m_refPosition = value;
					HandlePositionChanged(refOldValue, m_refPosition);
					this.NotifyPropertyChanged("Position");
					RaisePositionChanged(refOldValue, m_refPosition);
				}
			}
		}

		private IFWPropertyChangedEventHandler<T> m_ePositionChanged;
		public event IFWPropertyChangedEventHandler<T> PositionChanged
		{
			add
			{
				IFWPropertyChangedEventHandler<T> eOldHandler = m_ePositionChanged;
				IFWPropertyChangedEventHandler<T> eNewHandler;
				do
				{
					eNewHandler = eOldHandler;
					eOldHandler = System.Threading.Interlocked.CompareExchange<IFWPropertyChangedEventHandler<T>>(ref m_ePositionChanged, (IFWPropertyChangedEventHandler<T>)System.Delegate.Combine(eNewHandler, value), eNewHandler);
				} while (eOldHandler != eNewHandler);
			}
			remove
			{
				IFWPropertyChangedEventHandler<T> eOldHandler = m_ePositionChanged;
				IFWPropertyChangedEventHandler<T> eNewHandler;
				do
				{
					eNewHandler = eOldHandler;
					eOldHandler = System.Threading.Interlocked.CompareExchange<IFWPropertyChangedEventHandler<T>>(ref m_ePositionChanged, (IFWPropertyChangedEventHandler<T>)System.Delegate.Remove(eNewHandler, value), eNewHandler);
				} while (eOldHandler != eNewHandler);
			}
		}

		protected void RaisePositionChanged(T refOldValue, T refNewValue)
		{
			if (m_ePositionChanged != null)
			{
				m_ePositionChanged(this, new IFWPropertyChangedEventArgs<T>(refOldValue, refNewValue));
			}
		}

		#endregion

		protected IFWAbstractPushpinVM(IFWPushpinModel refPushpinModel)
			: base(refPushpinModel)
		{
		}

		/// <summary>
		/// Must set Position from Model and must handle a null Model, because clearing Model in
		/// Dispose calls it through HandleModelChanged. It can also run from the base constructor,
		/// before the subclass's own fields are set.
		/// </summary>
		protected abstract void UpdatePosition();

		#region Event handling

		protected void OnModelPositionChanged(object sender, IFWPropertyChangedEventArgs<IFWPositionModel> args)
		{
			UpdatePosition();
		}

		protected override void HandleModelChanged(IFWPushpinModel refOldValue, IFWPushpinModel refNewValue)
		{
			// Only the position event is wired here; the base call wires the rest. Position is
			// refreshed before the GUID, label, description and image file, so PositionChanged
			// handlers may still see the previous model's other values.
			if (refOldValue != null)
			{
				refOldValue.PositionChanged -= new IFWPropertyChangedEventHandler<IFWPositionModel>(OnModelPositionChanged);
			}

			if (refNewValue != null)
			{
				refNewValue.PositionChanged += new IFWPropertyChangedEventHandler<IFWPositionModel>(OnModelPositionChanged);
			}

			UpdatePosition();
			base.HandleModelChanged(refOldValue, refNewValue);
		}

		#endregion

		#region Protected methods

		/// <summary>
		/// Each position gets AddReference when it arrives and RemoveReference when it is replaced
		/// or cleared, both called with a null argument, so the two calls stay paired one to one.
		/// </summary>
		protected virtual void HandlePositionChanged(T refOldValue, T refNewValue)
		{
			if (refOldValue != null)
			{
				refOldValue.RemoveReference(null);
			}

			if (refNewValue != null)
			{
				refNewValue.AddReference(null);
			}
		}

		#endregion

		#region IIFWDisposable

		/// <summary>
		/// Clearing Position first releases its reference. base.Dispose then sets Model to null,
		/// which calls UpdatePosition again; in the Cartesian subclass that sets null once more and
		/// raises nothing.
		/// </summary>
		public override void Dispose()
		{
			Position = default(T);
			base.Dispose();
		}

		#endregion
	}

	/// <summary>
	/// Fixes the position type to the Cartesian position view model and adds nothing else.
	/// </summary>
	public abstract class IFWAbstractCartesianPushpinVM : IFWAbstractPushpinVM<IFWAbstractCartesianPositionVM>
	{
		protected IFWAbstractCartesianPushpinVM(IFWPushpinModel refPushpinModel):
			base(refPushpinModel)
		{
		}
	}

	public class IFWCartesianPushpinVM : IFWAbstractCartesianPushpinVM
	{
		public IFWCartesianPushpinVM(IFWPushpinModel refPushpinModel)
			: base(refPushpinModel)
		{
		}

		/// <summary>
		/// Builds a new position view model on every call, so each change to the model's position
		/// replaces the instance, which raises PositionChanged and pairs the reference calls. A
		/// model whose position is not a Cartesian model, or no model at all, gives a null
		/// Position.
		/// </summary>
		protected override void UpdatePosition()
		{
			if (Model != null && Model.Position is IFWAbstractCartesianPositionModel)
			{
				Position = new IFWCartesianPositionVM(Model.Position as IFWAbstractCartesianPositionModel);
			}
			else
			{
				Position = null;
			}
		}
	}
}
