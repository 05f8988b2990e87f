/*
 * Shows a window that, after its content renders, calls Initialize on its data context when that
 * context is a DataSetsWindowVM.
 */
using System;
using System.Windows;

namespace SellaNex.Presentation.View
{
    /// <summary>
    /// Interaction logic for DataSetsWindow.xaml
    /// </summary>
    public partial class DataSetsWindow : Window
    {
        public DataSetsWindow()
        {
            InitializeComponent();

            // Initialization waits for ContentRendered because this constructor never sets
            // DataContext, so a caller may assign it afterwards.
            this.ContentRendered += new EventHandler(DataSetsWindow_ContentRendered);
        }


        private void DataSetsWindow_ContentRendered(object sender, EventArgs e)
        {
            if (this.DataContext != null && this.DataContext is DataSetsWindowVM)
            {
                DataSetsWindowVM vm = this.DataContext as DataSetsWindowVM;
                if (vm != null)
                {
                    vm.Initialize();
                }
            }
        }
    }
}
