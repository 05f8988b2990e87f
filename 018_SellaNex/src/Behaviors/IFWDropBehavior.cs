/*
 * Makes the attached element a drop target and forwards each of its four drag events to a bindable
 * command. OnAttached sets AllowDrop and subscribes DragEnter, DragOver, DragLeave and Drop. Each
 * handler does nothing when its command is null, and otherwise calls RaiseCommand with the
 * DragEventArgs, the associated element and TargetObject cast to IInputElement. The handlers set
 * neither Effects nor Handled themselves, leaving both to the commands or to WPF's defaults.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;
using SellaNex.Commands;
using SellaNex.Helpers;

namespace SellaNex.Behaviors
{
    public class IFWDropBehavior : IFWTargetBehavior<FrameworkElement>
    {
        #region Commands management

        public static readonly DependencyProperty DropCommandProperty = DependencyProperty.Register(
            "DropCommand", typeof(ICommand), typeof(IFWDropBehavior), new FrameworkPropertyMetadata(null, (PropertyChangedCallback)null));
        /// <summary>
        /// Command to execute when an object is dropped
        /// </summary>
        public ICommand DropCommand
        {
            get { return (ICommand)GetValue(DropCommandProperty); }
            set { SetValue(DropCommandProperty, value); }
        }

        public static readonly DependencyProperty DragEnterCommandProperty = DependencyProperty.Register(
            "DragEnterCommand", typeof(ICommand), typeof(IFWDropBehavior), new FrameworkPropertyMetadata(null, (PropertyChangedCallback)null));
        /// <summary>
        /// Command to execute when a drag is in the bounds of the attached object
        /// </summary>
        public ICommand DragEnterCommand
        {
            get { return (ICommand)GetValue(DragEnterCommandProperty); }
            set { SetValue(DragEnterCommandProperty, value); }
        }

        public static readonly DependencyProperty DragLeaveCommandProperty = DependencyProperty.Register(
            "DragLeaveCommand", typeof(ICommand), typeof(IFWDropBehavior), new FrameworkPropertyMetadata(null, (PropertyChangedCallback)null));
        /// <summary>
        /// Command to execute when a drag leaves the bounds of the attached object
        /// </summary>
        public ICommand DragLeaveCommand
        {
            get { return (ICommand)GetValue(DragLeaveCommandProperty); }
            set { SetValue(DragLeaveCommandProperty, value); }
        }

        public static readonly DependencyProperty DragOverCommandProperty = DependencyProperty.Register(
            "DragOverCommand", typeof(ICommand), typeof(IFWDropBehavior), new FrameworkPropertyMetadata(null, (PropertyChangedCallback)null));
        /// <summary>
        /// Command to execute when a drag is in the bounds of the attached object
        /// </summary>
        public ICommand DragOverCommand
        {
            get { return (ICommand)GetValue(DragOverCommandProperty); }
            set { SetValue(DragOverCommandProperty, value); }
        }

        #endregion

        #region Interacitons with extern items

        /// <summary>
        /// The registered default is null; the constructor supplies the actual starting collection.
        /// </summary>
        public static readonly DependencyProperty AllowedTypesProperty = DependencyProperty.Register(
            "AllowedTypes", typeof(ObservableCollection<string>), typeof(IFWDropBehavior), new FrameworkPropertyMetadata(null, (PropertyChangedCallback)null));
        /// <summary>
        /// Specify which types an be droped in ihis attached object 
        /// </summary>
        public ObservableCollection<string> AllowedTypes
        {
            get { return (ObservableCollection<string>)GetValue(AllowedTypesProperty); }
            set { SetValue(AllowedTypesProperty, value); }
        }

        #endregion

        /// <summary>
        /// Each instance gets its own empty collection, whereas a non-null default in the property
        /// metadata would be one object shared by every instance.
        /// </summary>
        public IFWDropBehavior()
            : base()
        {
            AllowedTypes = new ObservableCollection<string>();
        }

        protected override void OnAttached()
        {
            base.OnAttached();
            // Without AllowDrop set, WPF raises none of the drag events below for the element.
            AssociatedObject.AllowDrop = true;
            AssociatedObject.DragEnter += this.OnDragEnter;
            AssociatedObject.DragOver += this.OnDragOver;
            AssociatedObject.DragLeave += this.OnDragLeave;
            AssociatedObject.Drop += this.OnDrop;
        }

        /// <summary>
        /// Handlers are removed before the base detaches, while AssociatedObject is still set.
        /// </summary>
        protected override void OnDetaching()
        {
            AssociatedObject.DragEnter -= this.OnDragEnter;
            AssociatedObject.DragOver -= this.OnDragOver;
            AssociatedObject.DragLeave -= this.OnDragLeave;
            AssociatedObject.Drop -= this.OnDrop;
            base.OnDetaching();
        }

        protected virtual void OnDragEnter(object sender, DragEventArgs e)
        {
            if (DragEnterCommand != null) {
                // The target passed to the command is null when TargetObject is not an
                // IInputElement.
                IInputElement target = TargetObject as IInputElement;
                DragEnterCommand.RaiseCommand(e, AssociatedObject, target);
            }
        }

        /// <summary>
        /// WPF raises DragOver repeatedly while the pointer moves over the element, so this command
        /// can run many times during one drag.
        /// </summary>
        protected virtual void OnDragOver(object sender, DragEventArgs e)
        {
            if (DragOverCommand != null) {
                IInputElement target = TargetObject as IInputElement;
                DragOverCommand.RaiseCommand(e, AssociatedObject, target);
            }
        }

        /// <summary>
        /// Fires when the drag moves off the element, typically after DragEnter.
        /// </summary>
        protected virtual void OnDragLeave(object sender, DragEventArgs e)
        {
            if (DragLeaveCommand != null) {
                IInputElement target = TargetObject as IInputElement;
                DragLeaveCommand.RaiseCommand(e, AssociatedObject, target);
            }
        }

        /// <summary>
        /// Receives the same DragEventArgs WPF passes to Drop, so the command can read the dragged
        /// data from it.
        /// </summary>
        protected virtual void OnDrop(object sender, DragEventArgs e)
        {
            if (DropCommand != null) {
                IInputElement target = TargetObject as IInputElement;
                DropCommand.RaiseCommand(e, AssociatedObject, target);
            }
        }
    }
}
