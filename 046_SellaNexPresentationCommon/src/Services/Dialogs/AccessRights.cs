using System.Linq.Expressions;
using System.Windows;
using System.Windows.Controls.Primitives;
using SellaNex.MVVM.ViewModel;
using SellaNex.Presentation.Common.Interfaces.Dialogs;

namespace SellaNex.Presentation.Common.Services.Dialogs
{
    /// <summary>
    /// Defines the access rights for experiences
    /// </summary>
    public enum AccessRights
    {
        /// <summary>
        /// Permissions to edit the experience
        /// </summary>
        Write,

        /// <summary>
        /// Pemissions to read the experience
        /// </summary>
        Read,

        /// <summary>
        /// Permissions to play the experience
        /// </summary>
        Play
    }
}
