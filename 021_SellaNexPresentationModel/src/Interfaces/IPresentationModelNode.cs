/*
 * Named tree node that links to its parent, returns its children by index or name, and reports its
 * full path and its root.
 */
using System;
using SellaNex.Presentation.XmlModel.Interfaces;

namespace SellaNex.Presentation.Model.Interfaces
{
    public interface IPresentationModelNode : INamedModel
    {
        IPresentationModelNode ParentNode { get; set; }
        int GetChildrenCount();
        IPresentationModelNode GetChild(int nIndex);
        IPresentationModelNode GetChild(String strName);
        string GetFullPath();
        IPresentationModelNode GetRootNode();
    }
}
