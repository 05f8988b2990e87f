/*
 * A visual control bound to an input visual view model, offering only a parameterless constructor.
 */
using SellaNex.Assets.Inputs;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.SystemCore;
using System.Windows;
using System.Windows.Controls;

namespace SellaNex.Assets.Controls
{
    public class IFWInputVisualControl : IFWVisualControl<IFWInputVisualVM>
    {
        public IFWInputVisualControl()
            : base()
        {

        }
    }
}
