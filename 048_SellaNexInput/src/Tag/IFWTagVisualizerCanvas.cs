/*
 * Canvas subclass adding nothing; as a Panel, it can host visualizations.
 */
using System.Windows;
using System.Windows.Controls;

namespace SellaNex.Input.Tag
{
    public class IFWTagVisualizerCanvas : Canvas
    {
        public IFWTagVisualizerCanvas()
        {
        }
    }
}
