/*
 * Picks one source object for a trigger and tells subclasses when it changes. A change of
 * SourceObject, SourceName or the resolver's resolved element recomputes the source, but only
 * while the trigger is attached. A hook pair runs only when the reference actually changes. The
 * generic subclass narrows the source to T and forwards to its own OnSourceAttached and
 * OnSourceDetaching pair.
 */
using System.Windows;
using System.Windows.Interactivity;
using SellaNex.MGRE.Gestures;
using SellaNex.Notifiers;

namespace SellaNex.Triggers
{
	/// <summary>
	/// Trigger whose source is the element named by SourceName, in the name scope of the
	/// associated element, or SourceObject when set; with neither, the associated element.
	/// OnSourceObjectAttached runs each time a source is found, OnSourceObjectDetaching before it
	/// is let go.
	/// </summary>
	public abstract class IFWTargetedTriggerBase : TriggerBase<DependencyObject>
	{
		public static readonly DependencyProperty SourceObjectProperty = DependencyProperty.Register("SourceObject", typeof(object), typeof(IFWTargetedTriggerBase),
			new PropertyMetadata(null, OnSourceChanged));

		public static readonly DependencyProperty SourceNameProperty = DependencyProperty.Register("SourceName", typeof(string), typeof(IFWTargetedTriggerBase),
			new PropertyMetadata(null, OnSourceChanged));

		/// <summary>
		/// Looks up SourceName in the name scope of the associated element; its
		/// ResolvedElementChanged event triggers a recompute.
		/// </summary>
		private readonly IFWNameResolver m_refSourceNameResolver = new IFWNameResolver();
		private object m_refSource;

		protected IFWTargetedTriggerBase()
		{
			m_refSourceNameResolver.ResolvedElementChanged += OnSourceNameResolvedElementChanged;
		}

		/// <summary>
		/// The object given as source; when null, the source is found through SourceName.
		/// </summary>
		public object SourceObject
		{
			// Returns the resolved source held in m_refSource, not the stored property value, so
			// it can be the named or associated element, and it is null before attach.
			get { return m_refSource; }
			set { SetValue(SourceObjectProperty, value); }
		}

		[CustomPropertyValueEditor(CustomPropertyValueEditor.Element)]
		public string SourceName
		{
			get { return (string)GetValue(SourceNameProperty); }
			set { SetValue(SourceNameProperty, value); }
		}

		protected virtual void OnSourceObjectAttached()
		{
		}

		protected virtual void OnSourceObjectDetaching()
		{
		}

		protected override void OnAttached()
		{
			base.OnAttached();
			m_refSourceNameResolver.NameScopeReferenceElement = AssociatedObject as FrameworkElement;
			UpdateSource();
		}

		/// <summary>
		/// The source is let go first, so the detaching hooks run while AssociatedObject is still
		/// set.
		/// </summary>
		protected override void OnDetaching()
		{
			SetSource(null);
			m_refSourceNameResolver.NameScopeReferenceElement = null;
			base.OnDetaching();
		}

		private static void OnSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			IFWTargetedTriggerBase refTrigger = (IFWTargetedTriggerBase)d;
			// SourceName is pushed into the resolver when either property changes, so the resolver
			// is current before the recompute.
			refTrigger.m_refSourceNameResolver.Name = refTrigger.SourceName;
			refTrigger.UpdateSource();
		}

		private void OnSourceNameResolvedElementChanged(object sender, IFWNameResolvedEventArgs e)
		{
			UpdateSource();
		}

		private void UpdateSource()
		{
			if (AssociatedObject == null)
				return;
			// SourceObject wins, then the named element, then the associated object; for example,
			// with SourceName matching an element and no SourceObject, that element becomes the
			// source.
			object refNewSource = GetValue(SourceObjectProperty) ?? m_refSourceNameResolver.Object ?? AssociatedObject;
			SetSource(refNewSource);
		}

		private void SetSource(object refNewSource)
		{
			if (ReferenceEquals(refNewSource, m_refSource))
				return;
			// The detaching hook runs while m_refSource still holds the old source, and the
			// attaching hook runs after it holds the new one, so both see the right object.
			if (m_refSource != null)
				OnSourceObjectDetaching();
			m_refSource = refNewSource;
			if (m_refSource != null)
				OnSourceObjectAttached();
		}
	}

	public abstract class IFWTargetedTriggerBase<T> : IFWTargetedTriggerBase where T : class
	{
		protected T Source { get; private set; }

		protected virtual void OnSourceAttached()
		{
		}

		protected virtual void OnSourceDetaching()
		{
		}

		protected override void OnSourceObjectAttached()
		{
			base.OnSourceObjectAttached();
			UpdateSource(SourceObject as T);
		}

		private void UpdateSource(T newSource)
		{
			if (!Equals(newSource, Source))
			{
				if (Source != null)
					OnSourceDetaching();
				Source = newSource;
				if (SourceObject != null)
					OnSourceAttached();
			}
		}

		protected override void OnSourceObjectDetaching()
		{
			base.OnSourceObjectDetaching();
			if (Source != null)
				OnSourceDetaching();
			// Source is cleared only after OnSourceDetaching, so subclasses can still reach the
			// old source while removing what they added to it.
			Source = null;
		}
	}
}
