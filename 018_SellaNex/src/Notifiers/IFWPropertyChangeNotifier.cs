using System;
using System.Windows;
using System.Windows.Data;

namespace SellaNex.Notifiers
{
    /// <summary>
    /// Watches one property of an object through a binding and raises ValueChanged, with the
    /// watched object as sender, each time its value changes. The object is held weakly.
    /// </summary>
    public class IFWPropertyChangeNotifier : DependencyObject, IDisposable
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(object), typeof(IFWPropertyChangeNotifier),
            new FrameworkPropertyMetadata(null, OnValueChanged));

        private readonly WeakReference m_refPropertySource;

        public IFWPropertyChangeNotifier(DependencyObject refPropertySource, string strPath)
            : this(refPropertySource, new PropertyPath(strPath))
        {
        }

        public IFWPropertyChangeNotifier(DependencyObject refPropertySource, DependencyProperty refProperty)
            : this(refPropertySource, new PropertyPath(refProperty))
        {
        }

        public IFWPropertyChangeNotifier(DependencyObject refPropertySource, PropertyPath refPropertyPath)
        {
            if (refPropertySource == null)
                throw new ArgumentNullException("refPropertySource");
            if (refPropertyPath == null)
                throw new ArgumentNullException("refPropertyPath");

            m_refPropertySource = new WeakReference(refPropertySource);
            Binding refBinding = new Binding();
            refBinding.Path = refPropertyPath;
            refBinding.Mode = BindingMode.OneWay;
            refBinding.Source = refPropertySource;
            BindingOperations.SetBinding(this, ValueProperty, refBinding);
        }

        public event EventHandler<IFWValueChangedEventArgs> ValueChanged;

        /// <summary>
        /// The watched object, null once it has been collected.
        /// </summary>
        public DependencyObject PropertySource
        {
            get { return m_refPropertySource.IsAlive ? m_refPropertySource.Target as DependencyObject : null; }
        }

        /// <summary>
        /// The current value of the watched property.
        /// </summary>
        public object Value
        {
            get { return GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWPropertyChangeNotifier refNotifier = (IFWPropertyChangeNotifier)d;
            EventHandler<IFWValueChangedEventArgs> refHandler = refNotifier.ValueChanged;
            if (refHandler != null)
                refHandler(refNotifier.PropertySource, new IFWValueChangedEventArgs(e.OldValue, e.NewValue));
        }

        public void Dispose()
        {
            BindingOperations.ClearBinding(this, ValueProperty);
            ValueChanged = null;
        }
    }
}
