using System.Windows;

namespace SellaNex.Input.Tag
{
    /// <summary>
    /// Provides data for tag visualizer events.
    /// </summary>
    public class IFWTagVisualizerEventArgs : RoutedEventArgs
    {
        #region Members

        /// <summary>
        /// Fixed at construction. This is the visualization the event concerns, while the event's
        /// Source is the visualizer that raised it.
        /// </summary>
        private readonly IFWTagVisualization m_refTagVisualization;

        #endregion

        #region Constructor
        /// <summary>
        /// Creates a new instance of TagVisualizerEventArgs.
        /// </summary>
        /// <param name="refTagVisualization">The visualization this event occurs for.</param>
        public IFWTagVisualizerEventArgs(IFWTagVisualization refTagVisualization)
        {
            this.m_refTagVisualization = refTagVisualization;
        }
        #endregion

        #region Properties
        /// <summary>
        /// The visualization this event occurs for.
        /// </summary>
        public IFWTagVisualization TagVisualization
        {
            get
            {
                return this.m_refTagVisualization;
            }
        }
        #endregion
    }
}
