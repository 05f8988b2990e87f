/*
 * WPF control base that holds a FrameworkElement being manipulated and a ContentManipulator view
 * model as dependency properties. Each property change is forwarded to a protected virtual hook
 * that receives the old and new values. The static constructor makes the control look up its
 * default style by its own type. The Loaded, visual and view-model hooks are empty here and are
 * for subclasses to fill in. Dispose clears the view model, which goes through the same change
 * path.
 */
using System;
using System.ComponentModel;

using System.Windows;
using System.Windows.Controls;


namespace Scene.Plugin.Composer.Controls
{
    //-----------------------------------------------------------------------
    #region ContentManipulatorControl Class

    public class ContentManipulatorControl : Control, IDisposable
    {
        #region Dependency Properties

        /// <summary>
        /// Defaults to null; the callback runs only when the stored value actually changes.
        /// </summary>
        public static readonly DependencyProperty AssociatedVisualProperty =
            DependencyProperty.Register("AssociatedVisual", typeof(FrameworkElement),
            typeof(ContentManipulatorControl),
            new FrameworkPropertyMetadata(null, OnAssociatedVisualChanged));
        [Category("ContentManipulatorControl Properties"), Description("Gets or sets the AssociatedVisual property. This dependency property indicates the control of the visual being manipulated.")]
        public FrameworkElement AssociatedVisual
        {
            get
            {
                return (FrameworkElement)GetValue(AssociatedVisualProperty);
            }
            set
            {
                SetValue(AssociatedVisualProperty, value);
            }
        }

        private static void OnAssociatedVisualChanged(DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            ContentManipulatorControl target =
                (ContentManipulatorControl)d;
            FrameworkElement oldAssociatedVisual = (FrameworkElement)e.OldValue;
            // Reads the value back from the property, which at this point already holds the new
            // value, so it matches e.NewValue.
            FrameworkElement newAssociatedVisual = target.AssociatedVisual;
            // The instance hook runs after the value is stored, so the property getter inside the
            // hook returns the new value.
            target.OnAssociatedVisualChanged(oldAssociatedVisual, newAssociatedVisual);
        }

        public static readonly DependencyProperty ViewModelProperty =
           DependencyProperty.Register("ViewModel", typeof(Manipulation.ContentManipulator),
           typeof(ContentManipulatorControl),
           new FrameworkPropertyMetadata(null,
               new PropertyChangedCallback(OnViewModelChanged)));

        [Category("ContentManipulatorControl Properties"), Description("Gets or sets the ViewModel property. This dependency property indicates the viewmodel being represented by this control.")]
        public Manipulation.ContentManipulator ViewModel
        {
            get
            {
                return (Manipulation.ContentManipulator)GetValue(ViewModelProperty);
            }
            set
            {
                SetValue(ViewModelProperty, value);
            }
        }

        private static void OnViewModelChanged(DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            ContentManipulatorControl target =
                (ContentManipulatorControl)d;
            Manipulation.ContentManipulator oldViewModel = (Manipulation.ContentManipulator)e.OldValue;
            Manipulation.ContentManipulator newViewModel = target.ViewModel;
            target.OnViewModelChanged(oldViewModel, newViewModel);
        }
        #endregion

        //---------------------------------------------------------------
        #region Constructor
        static ContentManipulatorControl()
        {
            // Without this override the implicit theme style for this type would not be found, and
            // the control would have no template.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ContentManipulatorControl), new FrameworkPropertyMetadata(typeof(ContentManipulatorControl)));
        }

        public ContentManipulatorControl()
            : base()
        {
            // Routes the instance's own Loaded event to the virtual handler so subclasses can
            // override it; WPF may raise Loaded again when the element is re-added to a tree.
            Loaded += new RoutedEventHandler(OnLoaded);
        }

        protected virtual void OnLoaded(object sender, RoutedEventArgs e)
        {
        }

        protected virtual void OnAssociatedVisualChanged(FrameworkElement oldAssociatedVisual,
            FrameworkElement newAssociatedVisual)
        {
        }

        protected virtual void OnViewModelChanged(Manipulation.ContentManipulator oldViewModel,
            Manipulation.ContentManipulator newViewModel)
        {
        }
        #endregion


        #region IDisposable Members

        /// <summary>
        /// Setting the view model to null runs OnViewModelChanged with the old instance and null,
        /// but only if a view model was set.
        /// </summary>
        public virtual void Dispose()
        {
            ViewModel = null;
        }

        #endregion
    }
    #endregion
    //-----------------------------------------------------------------------
}
