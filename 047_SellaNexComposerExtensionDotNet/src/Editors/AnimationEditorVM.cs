/*
 * Provides the shared edit-from-scene command for animation action editors. The constructor wraps
 * two virtual methods in a delegate command. The can-execute side checks that the action's target
 * composite is a local composite whose runtime instance is a visual with a control. The execute
 * side asks the derived class for an overlay and passes it to the visual configuration service,
 * and disposing the editor clears that overlay again. Swapping the command raises both a
 * property-name notification and a typed change event carrying the old and new command.
 */
namespace SellaNex.Composer.Extension.DotNet.Editors
{
    using SellaNex.Assets.Visuals;
    using SellaNex.Composer.Common;
    using SellaNex.Composer.Extensibility.Interfaces;
    using SellaNex.Composer.Extensibility.Services;
    using SellaNex.MVVM.ViewModel;
    using SellaNex.ServicesLocator.Interfaces;

    public abstract class AnimationEditorVM : MethodActionEditorVM
    {
        /// <summary>
        /// Backing field for EditFromScene. Derived classes can reach it directly, but writing it
        /// there bypasses both change notifications.
        /// </summary>
        protected IFWDelegateCommand m_refEditFromScene = null;
        private IFWPropertyChangedEventHandler<IFWDelegateCommand> m_PropertyChangedEventHandler;

        public IFWDelegateCommand EditFromScene
        {
            set
            {
                // The old value is captured before assignment so the typed event can report both
                // values. Assigning the same reference raises nothing.
                IFWDelegateCommand l_OldValue = m_refEditFromScene;

                if (m_refEditFromScene != value)
                {
                    m_refEditFromScene = value;
                    NotifyPropertyChanged("EditFromScene");

                    RaiseEditFromSceneChanged(l_OldValue, m_refEditFromScene);
                }
            }

            get
            {
                return m_refEditFromScene;
            }
        }

        public event IFWPropertyChangedEventHandler<IFWDelegateCommand> EditFromSceneChanged
        {
            add
            {
                IFWPropertyChangedEventHandler<IFWDelegateCommand> l_EventHandler;
                IFWPropertyChangedEventHandler<IFWDelegateCommand> l_EventHandler2 = m_PropertyChangedEventHandler;
                // Lock-free subscription: read the current delegate, build the combined one, and
                // publish it with CompareExchange only if the field still holds what was read. If
                // another thread changed it meanwhile, the loop retries with the value
                // CompareExchange returned.
                do
                {
                    l_EventHandler = l_EventHandler2;
                    IFWPropertyChangedEventHandler<IFWDelegateCommand> l_Handler = (IFWPropertyChangedEventHandler<IFWDelegateCommand>)System.Delegate.Combine(l_EventHandler, value);
                    l_EventHandler2 = System.Threading.Interlocked.CompareExchange<IFWPropertyChangedEventHandler<IFWDelegateCommand>>(ref m_PropertyChangedEventHandler, l_Handler, l_EventHandler);
                }
                while (l_EventHandler2 != (object)l_EventHandler);
            }

            remove
            {
                IFWPropertyChangedEventHandler<IFWDelegateCommand> l_EventHandler;
                IFWPropertyChangedEventHandler<IFWDelegateCommand> l_EventHandler2 = m_PropertyChangedEventHandler;
                do
                {
                    l_EventHandler = l_EventHandler2;
                    // Same retry loop as add, using Delegate.Remove so that one matching
                    // subscription is taken off.
                    IFWPropertyChangedEventHandler<IFWDelegateCommand> l_Handler = (IFWPropertyChangedEventHandler<IFWDelegateCommand>)System.Delegate.Remove(l_EventHandler, value);
                    l_EventHandler2 = System.Threading.Interlocked.CompareExchange<IFWPropertyChangedEventHandler<IFWDelegateCommand>>(ref m_PropertyChangedEventHandler, l_Handler, l_EventHandler);
                }
                while (l_EventHandler2 != (object)l_EventHandler);
            }
        }

        protected void RaiseEditFromSceneChanged(IFWDelegateCommand refOldValue, IFWDelegateCommand refNewValue)
        {
            if (m_PropertyChangedEventHandler != null)
            {
                m_PropertyChangedEventHandler(this, new IFWPropertyChangedEventArgs<IFWDelegateCommand>(refOldValue, refNewValue));
            }
        }

        public AnimationEditorVM(IIFWServicesLocator refServicesLocator)
            : base(refServicesLocator)
        {
            // The lambdas call virtual methods, so derived overrides of the check and the
            // execution take effect even though the command is built here.
            EditFromScene = new IFWDelegateCommand((objParameter) => ExecuteEditFromScene(objParameter), (objParameter) => CanExecuteEditFromScene(objParameter));
        }

        protected virtual void ExecuteEditFromScene(object objParameter)
        {
            IEditionOverlay l_refEditionOverlay = CreateEditionOverlay();
            // The overlay comes from CreateEditionOverlay on each execution, so every run installs
            // a new instance.
            ServicesLocator.Resolve<IVisualConfigurationService>().SetEditionOverlay(l_refEditionOverlay);
        }

        protected abstract IEditionOverlay CreateEditionOverlay();

        protected virtual bool CanExecuteEditFromScene(object objParameter)
        {
            if (DesignAction != null)
            {
                // Every branch below that obtained a composite calls RemoveReference exactly once
                // with the same key passed to GetTarget. A new branch must keep that pairing.
                AbstractDesignCompositeVM l_refDesignComposite = DesignAction.GetTarget("AEd_CEEFS");

                if (l_refDesignComposite != null)
                {
                    if (l_refDesignComposite.Definition != null && l_refDesignComposite.Definition is DesignLocalCompositeDefinitionVM)
                    {
                        if (((object)l_refDesignComposite.Definition as DesignLocalCompositeDefinitionVM).RuntimeInstanceId != null &&
                            ((object)l_refDesignComposite.Definition as DesignLocalCompositeDefinitionVM).RuntimeInstanceId is IFWVisualVM)
                        {
                            // Update Reference Counter
                            l_refDesignComposite.RemoveReference("AEd_CEEFS");

                            // The reference is released before this test, so returning true here
                            // still leaves the count balanced.
                            if ((((object)l_refDesignComposite.Definition as DesignLocalCompositeDefinitionVM).RuntimeInstanceId as IFWVisualVM).VisualControl != null)
                            {
                                return true;
                            }
                        }
                        else
                        {
                            l_refDesignComposite.RemoveReference("AEd_CEEFS");
                        }
                    }
                    else
                    {
                        l_refDesignComposite.RemoveReference("AEd_CEEFS");
                    }
                }
            }

            return false;
        }

        public override void Dispose()
        {
            // Clears the overlay installed by ExecuteEditFromScene, resolving the service before
            // base.Dispose runs.
            ServicesLocator.Resolve<IVisualConfigurationService>().SetEditionOverlay(null);
            base.Dispose();
        }
    }
}
