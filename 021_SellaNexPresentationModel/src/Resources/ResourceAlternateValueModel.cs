using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel.Attributes;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.MashUp;
using SellaNex.Presentation.Model.Properties;
using SellaNex.ServicesLocator.Interfaces;
using System;

namespace SellaNex.Presentation.Model.Resources
{
	/// <summary>
	/// A base class for resource alternate values, defining properties shared by every kind of presentation resource.<br/>
	/// The idea is that a resource can be made up of several alternate values, for example if we consider the resource
	/// of an image, we can have two alternate values, A, large, and B, small, where A and B are the same image, but of
	/// different sizes, for convenience on different layouts.
	/// </summary>
	public class ResourceAlternateValueModel : AbstractModel
	{
		/// <summary>
		/// The value of this resource: this is so broad a term that can range from images to cascading style sheets
		/// to periodic HTML5 templates downloaded over the network.
		/// </summary>
		protected PropertyValueModel m_refValue;

		/// <summary>
		/// See <see cref="Value"/>
		/// </summary>
		[IFWRegisterChild]
		public PropertyValueModel Value
		{
			// Returns the stored instance; null is possible, and Dispose sets it.
			get { return m_refValue; }
			set
			{
				// Old value is kept so HandleValueChanged and ValueChanged can see what was
				// replaced.
				PropertyValueModel refOldValue = m_refValue;

				// An equal value under != skips the whole sequence, so re-assigning the same
				// instance raises no events.
				if (ValidateValueChange(refOldValue, value))
				{
					// assign the new value.
					m_refValue = value;

					// handle the changed value, if needed.
					HandleValueChanged(refOldValue, m_refValue);

					// notify the property change.
					NotifyPropertyChanged(GetPropertyName(() => Value));

					// raise the appropriate event in subclasses.
					RaiseValueChanged(refOldValue, m_refValue);
				}
			}
		}

		/// <summary>
		/// Event raised on <see cref="Value"/> changed.
		/// </summary>
		public event IFWPropertyChangedEventHandler<PropertyValueModel> ValueChanged;

		/// <summary>
		/// Raise event <see cref="ValueChanged"/>.
		/// </summary>
		/// <param name="refOldValue">Value before the modification</param>
		/// <param name="refNewValue">Value after the modification</param>
		protected void RaiseValueChanged(PropertyValueModel refOldValue, PropertyValueModel refNewValue)
		{
			// No event arguments are built when nobody is subscribed.
			if (ValueChanged != null)
			{
				ValueChanged(this, new IFWPropertyChangedEventArgs<PropertyValueModel>(refOldValue, refNewValue));
			}
		}

		/// <summary>
		/// Validator for <see cref="Value"/>
		/// </summary>
		/// <param name="refOldValue">Value before the modification</param>
		/// <param name="refRequestedValue">Value after the modification</param>
		/// <returns><c>true</c> if the value is validated</returns>
		protected virtual bool ValidateValueChange(PropertyValueModel refOldValue, PropertyValueModel refRequestedValue)
		{
			// Subclasses overriding this should still refuse unchanged values, or the setter would
			// notify on every assignment.
			return refOldValue != refRequestedValue;
		}

		/// <summary>
		/// Handler for <see cref="Value"/>
		/// </summary>
		/// <param name="refOldValue">Value before the modification</param>
		/// <param name="refNewValue">Value after the modification</param>
		protected virtual void HandleValueChanged(PropertyValueModel refOldValue, PropertyValueModel refNewValue) { }

		#region Dimensions

		/// <summary>
		/// Width, intended in pixels (to be divided by the Density that <see cref="IPresentationResourceModel.BestValueForDeviceCapabilities"/> provides) where applicable.<br/>
		/// If the value is -1, then this is to be interpreted as an unknown or unspecified value.
		/// </summary>
		protected int m_refWidth;

		/// <summary>
		/// See <see cref="Width"/>
		/// </summary>
		public int Width
		{
			// Measured in pixels; -1 means unknown or unspecified, so check for it before dividing
			// by a density.
			get { return m_refWidth; }
			set
			{
				int refOldValue = m_refWidth;

				// Integer comparison, so assigning the same number twice notifies only once.
				if (ValidateWidthChange(refOldValue, value))
				{
					m_refWidth = value;

					// Unlike the binding model's setters, this class raises no data-change signal
					// after a change.
					HandleWidthChanged(refOldValue, m_refWidth);
					NotifyPropertyChanged(GetPropertyName(() => Width));
					RaiseWidthChanged(refOldValue, m_refWidth);
				}
			}
		}

		/// <summary>
		/// Event raised on <see cref="Width"/> changed
		/// </summary>
		public event IFWPropertyChangedEventHandler<int> WidthChanged;

		/// <summary>
		/// Raise event <see cref="WidthChanged"/>.
		/// </summary>
		/// <param name="refOldValue">Value before the modification</param>
		/// <param name="refNewValue">Value after the modification</param>
		protected void RaiseWidthChanged(int refOldValue, int refNewValue)
		{
			if (WidthChanged != null)
			{
				WidthChanged(this, new IFWPropertyChangedEventArgs<int>(refOldValue, refNewValue));
			}
		}

		/// <summary>
		/// Validator for <see cref="Width"/>
		/// </summary>
		/// <param name="refOldValue">Value before the modification</param>
		/// <param name="refRequestedValue">Value after the modification</param>
		/// <returns><c>true</c> if the value is validated</returns>
		protected virtual bool ValidateWidthChange(int refOldValue, int refRequestedValue)
		{
			// Only the value having changed is checked; -1 and other negatives are accepted.
			return refOldValue != refRequestedValue;
		}

		/// <summary>
		/// Handler for <see cref="Width"/>
		/// </summary>
		/// <param name="refOldValue">Value before the modification</param>
		/// <param name="refNewValue">Value after the modification</param>
		protected virtual void HandleWidthChanged(int refOldValue, int refNewValue) { }

		/// <summary>
		/// Height, intended in pixels (to be divided by the Density that <see cref="IPresentationResourceModel.BestValueForDeviceCapabilities"/> provides) where applicable.<br/>
		/// If the value is -1, then this is to be interpreted as an unknown or unspecified value.
		/// </summary>
		protected int m_refHeight;

		/// <summary>
		/// See <see cref="Height"/>
		/// </summary>
		public int Height
		{
			// As with Width, -1 stands for an unknown height.
			get { return m_refHeight; }
			set
			{
				int refOldValue = m_refHeight;

				// An unchanged height produces no hook call, notification or event.
				if (ValidateHeightChange(refOldValue, value))
				{
					m_refHeight = value;

					HandleHeightChanged(refOldValue, m_refHeight);
					NotifyPropertyChanged(GetPropertyName(() => Height));
					RaiseHeightChanged(refOldValue, m_refHeight);
				}
			}
		}

		/// <summary>
		/// Event raised on <see cref="Height"/> changed
		/// </summary>
		public event IFWPropertyChangedEventHandler<int> HeightChanged;

		/// <summary>
		/// Raise event <see cref="HeightChanged"/>.
		/// </summary>
		/// <param name="refOldValue">Value before the modification</param>
		/// <param name="refNewValue">Value after the modification</param>
		protected void RaiseHeightChanged(int refOldValue, int refNewValue)
		{
			if (HeightChanged != null)
			{
				HeightChanged(this, new IFWPropertyChangedEventArgs<int>(refOldValue, refNewValue));
			}
		}

		/// <summary>
		/// Validator for <see cref="Height"/>
		/// </summary>
		/// <param name="refOldValue">Value before the modification</param>
		/// <param name="refRequestedValue">Value after the modification</param>
		/// <returns><c>true</c> if the value is validated</returns>
		protected virtual bool ValidateHeightChange(int refOldValue, int refRequestedValue)
		{
			// No range check is made, so negative heights pass as long as they differ from the
			// current one.
			return refOldValue != refRequestedValue;
		}

		/// <summary>
		/// Handler for <see cref="Height"/>
		/// </summary>
		/// <param name="refOldValue">Value before the modification</param>
		/// <param name="refNewValue">Value after the modification</param>
		protected virtual void HandleHeightChanged(int refOldValue, int refNewValue) { }

		#endregion // Dimensions

		#region Encoding

		/// <summary>
		/// MIME Encoding type of the resource
		/// </summary>
		protected string m_refEncoding;

		/// <summary>
		/// See <see cref="Encoding"/>
		/// </summary>
		public string Encoding
		{
			// Expected to hold a MIME type string; null is accepted.
			get { return m_refEncoding; }
			set
			{
				string refOldValue = m_refEncoding;

				// String != compares contents, so an equal MIME string in another instance is no
				// change.
				if (ValidateEncodingChange(refOldValue, value))
				{
					m_refEncoding = value;

					HandleEncodingChanged(refOldValue, m_refEncoding);
					NotifyPropertyChanged(GetPropertyName(() => Encoding));
					RaiseEncodingChanged(refOldValue, m_refEncoding);
				}
			}
		}

		/// <summary>
		/// Event raised on <see cref="Encoding"/> changed
		/// </summary>
		public event IFWPropertyChangedEventHandler<string> EncodingChanged;

		/// <summary>
		/// Raise event <see cref="EncodingChanged"/>.
		/// </summary>
		/// <param name="refOldValue">Value before the modification</param>
		/// <param name="refNewValue">Value after the modification</param>
		protected void RaiseEncodingChanged(string refOldValue, string refNewValue)
		{
			if (EncodingChanged != null)
			{
				EncodingChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
			}
		}

		/// <summary>
		/// Validator for <see cref="Encoding"/>
		/// </summary>
		/// <param name="refOldValue">Value before the modification</param>
		/// <param name="refRequestedValue">Value after the modification</param>
		/// <returns><c>true</c> if the value is validated</returns>
		protected virtual bool ValidateEncodingChange(string refOldValue, string refRequestedValue)
		{
			// Only the change from the current value is checked; the MIME format is not validated.
			return refOldValue != refRequestedValue;
		}

		/// <summary>
		/// Handler for <see cref="Encoding"/>
		/// </summary>
		/// <param name="refOldValue">Value before the modification</param>
		/// <param name="refNewValue">Value after the modification</param>
		protected virtual void HandleEncodingChanged(string refOldValue, string refNewValue) { }

		#endregion // Encoding

		#region Byte Length

		/// <summary>
		/// Length in bytes of the resource.<br/>
		/// If the internal value is negative or 0, then this is to be interpreted as an unknown or unspecified value.
		/// </summary>
		protected long m_refLength = -1;

		/// <summary>
		/// <see cref="m_refLength"/>
		/// </summary>
		public long Length
		{
			// Starts at -1; any value of zero or below means the byte length is unknown.
			get { return m_refLength; }
			set
			{
				long refOldValue = m_refLength;

				// Length has no validator, handler or typed event hooks; only the generic
				// notification with old and new values is raised.
				if (m_refLength != value)
				{
					m_refLength = value;
					// Because the default is -1, assigning 0 is still reported as a change, though
					// both mean unknown.
					NotifyPropertyChanged(GetPropertyName(() => Length), refOldValue, value);
				}
			}
		}

		#endregion // Byte Length

		#region LastModificationDate

		/// <summary>
		/// The date of the last modification of the resource.
		/// <para>If <c>null</c>, then this is to be interpreted as an unknown or unspecified value.</para>
		/// </summary>
		protected DateTime? m_refLastModificationDate = null;

		/// <summary>
		/// See <see cref="m_refLastModificationDate"/>
		/// </summary>
		public DateTime? LastModificationDate
		{
			// null means the modification date is unknown; that is also the initial state.
			get { return m_refLastModificationDate; }
			set
			{
				DateTime? refOldValue = m_refLastModificationDate;

				// Nullable comparison: null to null is no change, null to a date is a change, and
				// two dates must match exactly, ticks and Kind-independent, to count as equal.
				if (m_refLastModificationDate != value)
				{
					m_refLastModificationDate = value;
					NotifyPropertyChanged(GetPropertyName(() => LastModificationDate), refOldValue, value);
				}
			}
		}

		#endregion // LastModificationDate

		#region Archive

		/// <summary>
		/// For resources that are downloaded via HTTP as part of an atomic unit where the client unpacks the package
		/// and detects the related resources <b>without further HTTP requests at runtime.</b><br/>
		/// An example astracted from Silverlight XAP files:
		/// <list type="bullet">
		/// <item>
		/// The client asks for an application:<br/>
		/// <c>http://localhost/Release/Removables/Slabs/Kiosk/UnitTest/project.xap</c> (with an XAP extension)
		/// <para>The server responds with a header</para><para><c>Content-Type: application/x-silverlight-app</c>.</para>
		/// </item>
		/// <item>
		/// The client recognizes that <c>application/x-silverlight-app</c> is a XAP file, unpacks it
		/// and internally recognized that another internal file is the assembly containing the entry point of the application.
		/// <para>The server does not respond, because the actual HTTP request is never made.</para>
		/// </item>
		/// </list>
		/// Moreover, the CAB format allows that a resource is downloaded and references another resource contained in the same archive:<br/>
		/// a CAB file containing a XAP package may also contain a PNG image, which would be referenced internally
		/// using the archive path followed by <c>#</c> and the internal file name.<br/>
		/// In other words, it is possible -with a CAB file- to download:
		/// <list type="number">
		/// <item>Without HTTP requests the image, because the resource file is already pointed from the request URL.</item>
		/// <item>Without HTTP requests the XAP, because it is internally referenced from the archive.</item>
		/// </list>
		/// </summary>
		protected string m_refArchive = String.Empty;

		/// <summary>
		/// See <see cref="Archive"/>
		/// </summary>
		public string Archive
		{
			// Starts as an empty string rather than null.
			get { return m_refArchive; }
			set
			{
				string refOldValue = m_refArchive;

				// Assigning null counts as a change from the initial empty string, since null !=
				// "".
				if (m_refArchive != value)
				{
					m_refArchive = value;
					NotifyPropertyChanged(GetPropertyName(() => Archive), refOldValue, value);
				}
			}
		}

		#endregion // Archive

		#region AbstractModel

		/// <summary>
		/// Finalization of <see cref="AbstractModel.Clone"/>: once one of the sub classes
		/// has cloned its attributes, call this method to fill in the remainder attributes.<br/>
		/// The copy takes into account a clone, rather than an additional possible instanciation
		/// through constructor: we are not in the case of constructor mechanism.
		/// </summary>
		/// <param name="refObj">IFWClonable to fill in from.</param>
		/// <param name="refServicesLocator">Services locator to process the clone</param>
		protected override void FillPropertiesFrom(object refObj, IIFWServicesLocator refServicesLocator)
		{
			// Inherited state is copied first, before this class's properties.
			base.FillPropertiesFrom(refObj, refServicesLocator);

			// A source that is not a ResourceAlternateValueModel leaves these properties at their
			// current values.
			ResourceAlternateValueModel refModel = refObj as ResourceAlternateValueModel;
			if (refModel != null)
			{
				Encoding = refModel.Encoding;
				// Each assignment goes through its setter, so the copy raises a change
				// notification for every field that differs from its defaults.
				Length = refModel.Length;
				Width = refModel.Width;
				Height = refModel.Height;
				LastModificationDate = refModel.LastModificationDate;
				Archive = refModel.Archive;
				// Value is cloned through the services locator; the other fields are plain value
				// or string copies.
				Value = refModel.Value != null ? refModel.Value.Clone(refServicesLocator) as PropertyValueModel : null;
			}
		}

		/// <summary>
		/// See <see cref="AbstractModel.FinalizeMashupBuilderProcessing"/>
		/// </summary>
		/// <param name="refContext">Processing context</param>
		internal override void FinalizeMashupBuilderProcessing(MashupBuilderProcessingContext refContext)
		{
			// Call base method
			base.FinalizeMashupBuilderProcessing(refContext);

			// The processed result replaces Value through the setter; if the context returns the
			// same instance, no change is reported.
			Value = refContext.ProcessPropertyValue(Value);
		}

		/// <summary>
		/// See <see cref="AbstractModel.FinalizeMashupInjectorProcessing"/>
		/// </summary>
		/// <param name="refContext">Processing context</param>
		internal override void FinalizeMashupInjectorProcessing(MashupInjectorProcessingContext refContext)
		{
			// Call base method
			base.FinalizeMashupInjectorProcessing(refContext);

			// Same replacement as in the builder pass, run after the base injector processing.
			Value = refContext.ProcessPropertyValue(Value);
		}

		/// <summary>
		/// Close the current instance
		/// </summary>
		public override void Dispose()
		{
			// Cleared through the setter, so HandleValueChanged and ValueChanged still fire with
			// the old value before the base class disposes.
			Value = null;

			// Runs after Value is cleared, so subscribers are notified while the instance is still
			// usable.
			base.Dispose();
		}

		#endregion // AbstractModel
	}
}
