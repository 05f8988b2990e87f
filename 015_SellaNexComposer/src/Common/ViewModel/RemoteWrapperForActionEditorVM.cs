/*
 * Wraps another action editor for actions whose target is a remote composite. Label, Description,
 * Initialize and disposal pass through to the wrapped editor. Each time NestedEditor is assigned,
 * including once in the constructor, the wrapped editor's Extension is copied into this object's
 * own Extension. NestedEditor and Extension share one pattern: a setter that acts only on change
 * calls a handler, raises PropertyChanged, then raises a typed changed event carrying the old and
 * new values.
 */
namespace SellaNex.Composer.Common.ViewModel
{
    using SellaNex.Composer.Extensibility.Interfaces;
    using SellaNex.MVVM.ViewModel;
    using SellaNex.Presentation.Model.Remoting;
    using System;
    using System.ComponentModel;

    public class RemoteWrapperForActionEditorVM : IFWViewModel, IActionEditor
    {
        /// <summary>
        /// Label and Description read straight from NestedEditor, so they need it to be non-null.
        /// </summary>
        public string Label
        {
            get
            {
                return NestedEditor.Label;
            }
        }

        public string Description
        {
            get
            {
                return NestedEditor.Description;
            }
        }

        protected IActionEditor m_refNestedEditor;
        public IActionEditor NestedEditor
        {
            get
            {
                return m_refNestedEditor;
            }
            // The handler runs first. A replacement therefore updates Extension and raises its
            // notifications and ExtensionChanged before anyone hears that NestedEditor changed.
            set
            {
                IActionEditor refOldValue = m_refNestedEditor;
                if (m_refNestedEditor != value)
                {
                    m_refNestedEditor = value;
                    HandleNestedEditorChanged(refOldValue, m_refNestedEditor);
                    NotifyPropertyChanged("NestedEditor");
                    RaiseNestedEditorChanged(refOldValue, m_refNestedEditor);
                }
            }
        }
        private IFWPropertyChangedEventHandler<IActionEditor> m_refNestedEditorChangedEventHandler;
        /// <summary>
        /// Adds handlers without a lock. Each pass builds a new delegate from a snapshot and stores
        /// it only if the field still holds that snapshot. CompareExchange returns the value it
        /// found, so a mismatch means another thread changed the field in between, and the loop
        /// retries with that value.
        /// </summary>
        public event IFWPropertyChangedEventHandler<IActionEditor> NestedEditorChanged
        {
            add
            {
                IFWPropertyChangedEventHandler<IActionEditor> refNewEventHandler = m_refNestedEditorChangedEventHandler;
                IFWPropertyChangedEventHandler<IActionEditor> refComparand;
                do
                {
                    refComparand = refNewEventHandler;
                    IFWPropertyChangedEventHandler<IActionEditor> refCombined = (IFWPropertyChangedEventHandler<IActionEditor>)Delegate.Combine(refComparand, value);
                    refNewEventHandler = System.Threading.Interlocked.CompareExchange(ref m_refNestedEditorChangedEventHandler, refCombined, refComparand);
                }
                while (refNewEventHandler != refComparand);
            }
            // Uses the same retry loop with Delegate.Remove; removing a handler that was never
            // added leaves the list as it was.
            remove
            {
                IFWPropertyChangedEventHandler<IActionEditor> refNewEventHandler = m_refNestedEditorChangedEventHandler;
                IFWPropertyChangedEventHandler<IActionEditor> refComparand;
                do
                {
                    refComparand = refNewEventHandler;
                    IFWPropertyChangedEventHandler<IActionEditor> refCombined = (IFWPropertyChangedEventHandler<IActionEditor>)Delegate.Remove(refComparand, value);
                    refNewEventHandler = System.Threading.Interlocked.CompareExchange(ref m_refNestedEditorChangedEventHandler, refCombined, refComparand);
                }
                while (refNewEventHandler != refComparand);
            }
        }
        /// <summary>
        /// Passes the old and new editors in that order; nothing happens when no handler is
        /// attached.
        /// </summary>
        protected void RaiseNestedEditorChanged(IActionEditor refOldValue, IActionEditor refNewValue)
        {
            if (m_refNestedEditorChangedEventHandler != null)
            {
                m_refNestedEditorChangedEventHandler(this, new IFWPropertyChangedEventArgs<IActionEditor>(refOldValue, refNewValue));
            }
        }

        protected IActionEditorExtension m_refExtension;
        public IActionEditorExtension Extension
        {
            get
            {
                return m_refExtension;
            }
            set
            {
                IActionEditorExtension refOldValue = m_refExtension;
                if (m_refExtension != value)
                {
                    m_refExtension = value;
                    HandleExtensionChanged(refOldValue, m_refExtension);
                    NotifyPropertyChanged("Extension");
                    RaiseExtensionChanged(refOldValue, m_refExtension);
                }
            }
        }
        private IFWPropertyChangedEventHandler<IActionEditorExtension> m_refExtensionChangedEventHandler;
        /// <summary>
        /// Uses the same lock-free add and remove loops as NestedEditorChanged.
        /// </summary>
        public event IFWPropertyChangedEventHandler<IActionEditorExtension> ExtensionChanged
        {
            add
            {
                IFWPropertyChangedEventHandler<IActionEditorExtension> refNewEventHandler = m_refExtensionChangedEventHandler;
                IFWPropertyChangedEventHandler<IActionEditorExtension> refComparand;
                do
                {
                    refComparand = refNewEventHandler;
                    IFWPropertyChangedEventHandler<IActionEditorExtension> refCombined = (IFWPropertyChangedEventHandler<IActionEditorExtension>)Delegate.Combine(refComparand, value);
                    refNewEventHandler = System.Threading.Interlocked.CompareExchange(ref m_refExtensionChangedEventHandler, refCombined, refComparand);
                }
                while (refNewEventHandler != refComparand);
            }
            remove
            {
                IFWPropertyChangedEventHandler<IActionEditorExtension> refNewEventHandler = m_refExtensionChangedEventHandler;
                IFWPropertyChangedEventHandler<IActionEditorExtension> refComparand;
                do
                {
                    refComparand = refNewEventHandler;
                    IFWPropertyChangedEventHandler<IActionEditorExtension> refCombined = (IFWPropertyChangedEventHandler<IActionEditorExtension>)Delegate.Remove(refComparand, value);
                    refNewEventHandler = System.Threading.Interlocked.CompareExchange(ref m_refExtensionChangedEventHandler, refCombined, refComparand);
                }
                while (refNewEventHandler != refComparand);
            }
        }
        protected void RaiseExtensionChanged(IActionEditorExtension refOldValue, IActionEditorExtension refNewValue)
        {
            if (m_refExtensionChangedEventHandler != null)
            {
                m_refExtensionChangedEventHandler(this, new IFWPropertyChangedEventArgs<IActionEditorExtension>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Assigning through the property rather than the field makes the constructor pick up the
        /// wrapped editor's Extension. No handler can be attached to the changed events yet.
        /// </summary>
        public RemoteWrapperForActionEditorVM(IActionEditor refEditor)
        {
            NestedEditor = refEditor;
        }

        /// <summary>
        /// Clears Extension before taking the new editor's one. Switching from editor A to editor B
        /// can therefore raise two Extension changes: A's extension to null, then null to B's. The
        /// value is read only here, so a later change to the wrapped editor's Extension is not
        /// followed. Setting NestedEditor to null leaves Extension at null.
        /// </summary>
        protected virtual void HandleNestedEditorChanged(IActionEditor refOldValue, IActionEditor refNewValue)
        {
            if (refOldValue != null)
            {
                Extension = null;
            }
            if (refNewValue != null)
            {
                Extension = refNewValue.Extension;
            }
        }
        /// <summary>
        /// Empty hook for subclasses, called after the field is updated and before PropertyChanged
        /// and ExtensionChanged are raised.
        /// </summary>
        protected virtual void HandleExtensionChanged(IActionEditorExtension refOldValue, IActionEditorExtension refNewValue)
        {
        }

        /// <summary>
        /// Accepts only actions whose Target is a RemoteCompositeModel. For a null or any other
        /// target it throws before the wrapped editor is touched.
        /// </summary>
        public void Initialize(AbstractDesignCompositeVM refComposite, DesignActionVM refAction)
        {
            if ((refAction.Target != null) && (refAction.Target is RemoteCompositeModel))
            {
                NestedEditor.Initialize(refComposite, refAction);
            }
            else
            {
                throw new System.Exception("A remote wrapper action editor should be associated with a remote action !");
            }
        }

        /// <summary>
        /// Disposes the wrapped editor when it implements IDisposable, then the base view model.
        /// </summary>
        public override void Dispose()
        {
            if (NestedEditor is IDisposable)
            {
                (NestedEditor as IDisposable).Dispose();
            }
            base.Dispose();
        }
    }
}
