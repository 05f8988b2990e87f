/*
 * Runs a bindable command when the attached polygon is pressed with the left mouse button or
 * touched. The command is executed with a null parameter, and nothing happens while Command is
 * null. The handlers are added on attach and removed on detach.
 */
using System;
using System.Windows.Interactivity;
using System.Windows.Shapes;
using System.Windows;
using SellaNex.MVVM.ViewModel;
using System.Windows.Input;

namespace SellaNex.Presentation.View.WPF.Behaviors
{
    public class InteractivePolygonBehavior : Behavior<Polygon>
    {
        /// <summary>
        /// Registered as a dependency property so the command can be supplied through data binding.
        /// </summary>
        public static readonly DependencyProperty CommandProperty =
          DependencyProperty.Register("Command", typeof(IFWDelegateCommand), typeof(InteractivePolygonBehavior), new FrameworkPropertyMetadata((IFWDelegateCommand)null));

        public IFWDelegateCommand Command
        {
            get
            {
                return (IFWDelegateCommand)GetValue(CommandProperty);
            }
            set
            {
                SetValue(CommandProperty, value);
            }
        }

        protected override void OnAttached()
        {
            base.OnAttached();

            this.AssociatedObject.MouseLeftButtonDown += new MouseButtonEventHandler(OnAssociatedObjectMouseLeftButtonDown);
            this.AssociatedObject.TouchDown += new EventHandler<TouchEventArgs>(OnAssociatedObjecTouchDown);
        }

        protected override void OnDetaching()
        {
            this.AssociatedObject.MouseLeftButtonDown -= new MouseButtonEventHandler(OnAssociatedObjectMouseLeftButtonDown);
            this.AssociatedObject.TouchDown -= new EventHandler<TouchEventArgs>(OnAssociatedObjecTouchDown);

            base.OnDetaching();  
        }
        #region EventHandlers
        /// <summary>
        /// Touch is marked handled after running the command, so the platform does not promote it
        /// to a mouse event that would run the command a second time.
        /// </summary>
        private void OnAssociatedObjecTouchDown(object sender, TouchEventArgs e)
        {
            if (Command!=null)
            {
                Command.Execute(null);
                e.Handled = true;
            }
        }

        /// <summary>
        /// Unlike the touch handler, this leaves the mouse press unhandled, so it keeps routing to
        /// ancestor elements.
        /// </summary>
        private void OnAssociatedObjectMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (Command != null)
            {
                Command.Execute(null);
            }
        }
        #endregion
    }
}
