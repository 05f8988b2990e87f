using System;
using SellaNex.Presentation.Model.Model.ReferenceContext;
using SellaNex.SystemCore;
namespace SellaNex.Composer.Common.Referencing.ReferenceNodes {
	/// <summary>
	/// Defines the interface of a reference node
	/// </summary>
	public interface IDesignReferenceNode : IDisposable {
        /// <summary>
        /// Parent of this node in the reference tree, null for a root.
        /// </summary>
        IDesignReferenceNode ParentNode { get; set; }
        IFWObservableCollection<IDesignReferenceNode> ChildrenNodes { get; set; }

		/// <summary>
		/// Builds the reference context this node stands for.
		/// </summary>
		ReferenceContext GetReferenceContext();
	}
}
