using System;
using SellaNex.Notifiers;
using System.Windows;
using System.ComponentModel;

namespace SellaNex.Triggers
{
	/// <summary>
	/// This custom trigger has been created to allow detecting when a property enters a specific range.
	/// You specify a property name, the minimum value of the range and the maximum value of the range.
	/// When the value goes from outside the range to inside it, this trigger will fire.
	/// </summary>
	/// 
	[Obsolete("Since .Net 4.0, triggers can have conditions that should be used to replace the IFWPropertyEntersRangeTrigger.")]
	public class IFWPropertyEntersRangeTrigger : IFWTargetedTriggerBase<DependencyObject>
	{
		/// <summary>
		/// Dependency property for the name of the property to listen to. Since there are an infinite possible properties that you
		/// can listen to, this is not going to be a typed trigger.
		/// </summary>
		public static readonly DependencyProperty PropertyNameProperty = DependencyProperty.Register(
			"PropertyName", typeof(string), typeof(IFWPropertyEntersRangeTrigger)
			, new FrameworkPropertyMetadata("ActualWidth"));

		/// <summary>
		/// Dependency property for the minimum value of the range.
		/// </summary>
		public static readonly DependencyProperty MinRangeValueProperty = DependencyProperty.Register(
			"MinRangeValue", typeof(double), typeof(IFWPropertyEntersRangeTrigger)
			, new FrameworkPropertyMetadata(0.0));

		/// <summary>
		/// Dependency property for the maximum value of the range.
		/// </summary>
		public static readonly DependencyProperty MaxRangeValueProperty = DependencyProperty.Register(
			"MaxRangeValue", typeof(double), typeof(IFWPropertyEntersRangeTrigger)
			, new FrameworkPropertyMetadata(100.0));

		/// <summary>
		/// Gets and sets the PropertyName property. This dependency 
		/// property indicates the name of the property to listen to. 
		/// </summary>
		public string PropertyName
		{
			get
			{
				return (string)GetValue(PropertyNameProperty);
			}
			set
			{
				SetValue(PropertyNameProperty, value);
			}
		}

		/// <summary>
		/// Gets and sets the MinRangeValue property. This dependency 
		/// property indicates the minimum value of the range.
		/// </summary>
		public double MinRangeValue
		{
			get
			{
				return (double)GetValue(MinRangeValueProperty);
			}
			set
			{
				SetValue(MinRangeValueProperty, value);
			}
		}

		/// <summary>
		/// Gets and sets the MaxRangeValue property. This dependency 
		/// property indicates the maximum value of the range.
		/// </summary>
		public double MaxRangeValue
		{
			get
			{
				return (double)GetValue(MaxRangeValueProperty);
			}
			set
			{
				SetValue(MaxRangeValueProperty, value);
			}
		}

		/// <summary>
		/// Called when the object is attached to the source. This method will gather the
		/// type descriptors for the source and it will create a dependency property descriptor
		/// to enable retrieving the dependency property used to create the property descriptor.
		/// It will initialize a property change notifier to be able to listen to changes to that
		/// property.
		/// </summary>
		protected override void OnSourceAttached()
		{
			base.OnSourceAttached();

			m_refPropertyChangeListener = null;
			m_refDependencyProperty = null;

			if (Source != null)
			{
				// The property is looked up by name on the Source's type; a name that is missing
				// or that is not a dependency property leaves both fields null and the trigger
				// never fires.
				PropertyDescriptorCollection lProperties = TypeDescriptor.GetProperties(Source);
				PropertyDescriptor lPropertyDescriptor = lProperties[PropertyName];
				if (lPropertyDescriptor != null)
				{
					DependencyPropertyDescriptor lDependencyPropertyDescriptor = DependencyPropertyDescriptor.FromProperty(lPropertyDescriptor);
					m_refDependencyProperty = lDependencyPropertyDescriptor != null ? lDependencyPropertyDescriptor.DependencyProperty : null;
					if (m_refDependencyProperty != null)
					{
						// Change notifications go through the notifier because plain CLR
						// properties raise nothing this trigger could hear.
						m_refPropertyChangeListener = new IFWPropertyChangeNotifier(Source, m_refDependencyProperty);
						m_refPropertyChangeListener.ValueChanged += OnPropertyChangeListenerValueChanged;
					}
				}
			}
		}

		/// <summary>
		/// Tries to execute the actions of the trigger's associated behavior, if the value of the property
		/// went from outside the range to inside it.
		/// </summary>
		private void OnPropertyChangeListenerValueChanged(object sender, IFWValueChangedEventArgs e)
		{
			// The casts assume a double property, as the default ActualWidth is; any other type
			// throws here.
			double lOldValue = (double)e.OldValue;
			double lNewValue = (double)e.NewValue;

			if (Source != null)
			{
				// Both bounds are inclusive. With the range 0 to 100, a move from 120 to 100
				// fires, 50 to 60 does not, and 100 to 101 does not.
				if (lOldValue < MinRangeValue || lOldValue > MaxRangeValue)
				{
					if (lNewValue >= MinRangeValue && lNewValue <= MaxRangeValue)
					{
						InvokeActions(null);
					}
				}
			}
		}

		/// <summary>
		/// Called when the object is detaching from the source, to dispose of the 
		/// property change notifier.
		/// </summary>
		protected override void OnSourceDetaching()
		{
			base.OnSourceDetaching();
			// The notifier is dropped without unsubscribing ValueChanged.
			m_refDependencyProperty = null;
			m_refPropertyChangeListener = null;
		}

		private DependencyProperty m_refDependencyProperty;
		private IFWPropertyChangeNotifier m_refPropertyChangeListener;
	}
}
