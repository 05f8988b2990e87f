/*
 * Holds one IFWComposerParameterRoles value for a composer parameter. It is set by the constructor
 * and can be replaced later.
 */
using System.ComponentModel.Composition;

using SellaNex.MVVM.ViewModel;

namespace SellaNex.SystemCore.Reflection
{
    /// <summary>
    /// Describes the role of a composer parameter
    /// </summary>
    public class IFWComposerParameterInfo
   {
      public const string c_strCOMPOSER_PARAMETER_INFO_NAME = "Composer_Parameter";

      #region Role
      protected SellaNex.Attributes.IFWComposerParameterRoles m_refRole;
      public SellaNex.Attributes.IFWComposerParameterRoles Role
      {
         get { return m_refRole; }
         set
         {
            // The setter only stores a differing value. No event or property notification is
            // raised.
            if (m_refRole != value)
            {
               m_refRole = value;
            }
         }
      } 
      #endregion

      public IFWComposerParameterInfo(SellaNex.Attributes.IFWComposerParameterRoles eRole)
      {
         Role = eRole;
      }
   }
}
