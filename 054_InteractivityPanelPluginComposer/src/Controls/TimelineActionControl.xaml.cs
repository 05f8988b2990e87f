using System.CodeDom.Compiler;
using System.Windows.Controls;
namespace InteractivityPanel.Plugin.Composer.Controls
{
    /// <summary>
    /// Interaction logic for TimelineActionControl.xaml
    /// </summary>
    public partial class TimelineActionControl : UserControl
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public TimelineActionControl()
        {
            // Builds the border and the move and resize thumbs declared in the markup.
            InitializeComponent();
        }
    }
}
