/*
 * Event data holding the previous and the new INamedModel of a change; both public fields start
 * null until the raiser sets them.
 */
using SellaNex.Composer.Services;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.Presentation.XmlModel.Interfaces;
using System;

namespace SellaNex.Composer.Contracts.Services
{
    public class SelectionEventArgs : System.EventArgs
    {
        public Presentation.XmlModel.Interfaces.INamedModel OldValue;
        public Presentation.XmlModel.Interfaces.INamedModel NewValue;
        
    }
}
