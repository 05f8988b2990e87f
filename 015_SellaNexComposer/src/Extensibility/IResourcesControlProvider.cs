using System.Windows;

namespace SellaNex.Composer.Extensibility
{
}
