#region Namespaces
#endregion

namespace SellaNex.Presentation.Model.Visuals
{
    /// <summary>
    /// Context information about a presentation
    /// </summary>
    public class PresentationContext : VisualContext
    {
        /// <summary>
        /// Gets the presentation
        /// </summary>
        /// <value>The presentation space.</value>
		public PresentationModel Presentation { get; protected set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="SellaNex.Presentation.Model.Visuals.PresentationContext"/> class.
        /// </summary>
        /// <param name="refPresentation">Reference presentation.</param>
        public PresentationContext(PresentationModel refPresentation)
        {
            // Set once here; only subclasses can replace it through the protected setter.
            this.Presentation = refPresentation;
        }
    }
}
