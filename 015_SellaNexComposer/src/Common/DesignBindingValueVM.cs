/*
 * Abstract base for design values that are bound to a named value definition. Subclasses resolve
 * the binding source, and a value can point to a different value as the root of its binding chain.
 */
using SellaNex.Presentation.Model.Common;

namespace SellaNex.Composer.Common
{
    public abstract class DesignBindingValueVM : DesignValueVM
    {
        public abstract DesignNamedValueDefinitionVM GetBindingSource(CompositeModel refOwner, string strReferenceTag, DesignBindingContext refContext = null);
    
        protected DesignBindingValueVM()
            : base()
        {
        }

        /// <summary>
        /// By default a value is the root of its own chain. Converter values override this to
        /// return the value bound to their first argument input instead.
        /// </summary>
        public virtual DesignBindingValueVM GetOriginalBindingsChainsRoot()
        {
            return this;
        }

        public override void Dispose()
        {
            base.Dispose();
        }
    }
}
