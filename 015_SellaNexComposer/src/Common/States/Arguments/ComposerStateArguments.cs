/*
 * Argument objects handed along with composer state changes. Each one carries the state being
 * left, and the save variant adds flags for what should follow the save.
 */
namespace SellaNex.Composer.Common.States.Arguments
{
    public class ComposerStateArguments
    {
        /// <summary>
        /// No constructor here sets this, so it keeps its default until the caller assigns it.
        /// </summary>
        public ComposerState PreviousState
        {
            get;
            set;
        }
    }

    public class PainWindowSaveArguments : ComposerStateArguments
    {
        public bool IsPublishNeeded
        {
            get;
            set;
        }
        
        public bool IsCloseXPNeeded
        {
            get;
            set;
        }
        
        public bool IsCloseComposerNeeded
        {
            get;
            set;
        }

        /// <summary>
        /// Every flag defaults to false, so a call with no arguments asks for none of the follow-up
        /// steps.
        /// </summary>
        public PainWindowSaveArguments(bool bIsPublishNeeded = false, bool bIsCloseXPNeeded = false, bool bIsCloseComposerNeeded = false)
        {
            IsPublishNeeded = bIsPublishNeeded;
            IsCloseXPNeeded = bIsCloseXPNeeded;
            IsCloseComposerNeeded = bIsCloseComposerNeeded;
        }
    }

    public class PainWindowSaveAsArguments : ComposerStateArguments
    {
    }

    public class PainWindowRunPreviewArguments : ComposerStateArguments
    {
    }
}
