/*
 * Routed event data carrying the tag visualization an event concerns; RaiseTagVisualizationEvent
 * creates it and sets its RoutedEvent before raising.
 */
using System.Windows;

namespace SellaNex.Input.Tag
{
	public class IFWTagVisualizationEventArgs : RoutedEventArgs
	{
		private readonly IFWTagVisualization m_refTagVisualization;
		public IFWTagVisualizationEventArgs(IFWTagVisualization refTagVisualization)
		{
			m_refTagVisualization = refTagVisualization;
		}
		public IFWTagVisualization Visualization
		{
			get { return m_refTagVisualization; }
		}
	}
}
