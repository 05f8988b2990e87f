using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using SellaNex.Input.Controls;

namespace SellaNex.Input
{
    /// <summary>
    /// Interaction logic for TouchConfigurationPanel.xaml
    /// </summary>
    public partial class TouchConfigurationPanel : UserControl, IDisposable
    {
    }
}
