/*
 * Defines the argument types for the tree events raised when the user picks an action or resets
 * the selection. Each type owns one static IFWTreeEvent descriptor. Its constructor passes that
 * descriptor and the raising node to the base class, so every instance is tied to its named event.
 * All five descriptors use bubbling routing. The payload differs by type: a plain action
 * definition, an action with a design composite, local or remote target, or nothing at all for a
 * reset.
 */
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.Composer.Common;
using SellaNex.Presentation.Model.Common;

namespace SellaNex.Composer.ViewModel.Selector
{
    /// <summary>
    /// Carries the chosen action definition from a leaf node. The event bubbles, so it travels from
    /// the source up to the ancestors that handle it.
    /// </summary>
    public class GenericActionSelectedEventArgs : IFWTreeEventArgs
    {
        public DesignActionDefinitionVM ActionDefinition { get; protected set; }
        
        /// <summary>
        /// refSource is the node that raises the event. GenericActionNodeVM passes itself here when
        /// it becomes selected.
        /// </summary>
        public GenericActionSelectedEventArgs(IFWTreeViewModel refSource, DesignActionDefinitionVM refActionDefinition)
            : base(GenericActionSelectedEventArgs.Event, refSource)
        {
            ActionDefinition = refActionDefinition;
        }

        /// <summary>
        /// The constructor hands this single shared descriptor to the base, so every
        /// GenericActionSelectedEventArgs instance routes as the same "GenericActionSelected"
        /// bubbling event.
        /// </summary>
        public static IFWTreeEvent Event = new IFWTreeEvent("GenericActionSelected", IFWRoutingMode.Bubbling);
    }

    public class InvokeServiceActionSelectedEventArgs : IFWTreeEventArgs
    {
        public DesignActionDefinitionVM ActionDefinition { get; protected set; }
        /// <summary>
        /// Target is the design composite that the chosen service action should be invoked on.
        /// </summary>
        public AbstractDesignCompositeVM Target { get; protected set; }
        
        public InvokeServiceActionSelectedEventArgs(IFWTreeViewModel refSource, DesignActionDefinitionVM refActionDefinition, AbstractDesignCompositeVM refTarget)
            : base(InvokeServiceActionSelectedEventArgs.Event, refSource)
        {
            ActionDefinition = refActionDefinition;
            Target = refTarget;
        }

        public static IFWTreeEvent Event = new IFWTreeEvent("InvokeServiceActionSelected", IFWRoutingMode.Bubbling);
    }

    public class LocalInvokeServiceActionSelectedEventArgs : IFWTreeEventArgs
    {
        public DesignActionDefinitionVM ActionDefinition { get; protected set; }
        /// <summary>
        /// The target here is a CompositeModel rather than a design view model. This keeps the
        /// local case distinct from the design-composite and remote variants.
        /// </summary>
        public CompositeModel Target { get; protected set; }
        
        public LocalInvokeServiceActionSelectedEventArgs(IFWTreeViewModel refSource, DesignActionDefinitionVM refActionDefinition, CompositeModel refTarget)
            : base(LocalInvokeServiceActionSelectedEventArgs.Event, refSource)
        {
            ActionDefinition = refActionDefinition;
            Target = refTarget;
        }

        public static IFWTreeEvent Event = new IFWTreeEvent("LocalInvokeServiceActionSelected", IFWRoutingMode.Bubbling);
    }

    public class RemoteInvokeServiceActionSelectedEventArgs : IFWTreeEventArgs
    {
        public DesignActionDefinitionVM ActionDefinition { get; protected set; }
        /// <summary>
        /// The target is typed as a remote composite model. This lets handlers tell remote
        /// invocations apart from local ones by event type alone.
        /// </summary>
        public SellaNex.Presentation.Model.Remoting.RemoteCompositeModel Target { get; protected set; }
        
        public RemoteInvokeServiceActionSelectedEventArgs(IFWTreeViewModel refSource, DesignActionDefinitionVM refActionDefinition, SellaNex.Presentation.Model.Remoting.RemoteCompositeModel refTarget)
            : base(RemoteInvokeServiceActionSelectedEventArgs.Event, refSource)
        {
            ActionDefinition = refActionDefinition;
            Target = refTarget;
        }

        public static IFWTreeEvent Event = new IFWTreeEvent("RemoteInvokeServiceActionSelected", IFWRoutingMode.Bubbling);
    }

    /// <summary>
    /// A reset carries only its source node. Handlers learn of the reset from the event itself,
    /// with no extra data.
    /// </summary>
    public class SelectionResetEventArgs : IFWTreeEventArgs
    {
        public SelectionResetEventArgs(IFWTreeViewModel refSource)
            : base(SelectionResetEventArgs.Event, refSource)
        {

        }

        public static IFWTreeEvent Event = new IFWTreeEvent("SelectionReset", IFWRoutingMode.Bubbling);
    }
}
