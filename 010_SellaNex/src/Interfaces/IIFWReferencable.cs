using System.Diagnostics.CodeAnalysis;

namespace SellaNex.Interfaces
{
    /// <summary>
    /// Defines a structure that can be referenced.
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1040:AvoidEmptyInterfaces", Justification = "This is an intended tag for smooth references management")]
    public interface IIFWReferencable
    {
        /// <summary>
        /// Gets the number of references of this instance
        /// </summary>
        int ReferencesCount { get; }

        /// <summary>
        /// Adds a reference to this instance
        /// </summary>
        /// <param name="strReferenceTag">Optional informations about the reference</param>
        void AddReference(string strReferenceTag = null);

        /// <summary>
        /// Removes a reference from this instance
        /// <param name="strReferenceTag">Optional informations about the reference</param>
        /// </summary>
        void RemoveReference(string strReferenceTag = null);
    }
}
