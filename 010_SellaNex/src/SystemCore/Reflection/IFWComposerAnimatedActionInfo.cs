/*
 * Holds the names of the properties that an animated composer action affects. The array is given
 * to the constructor and stored as that same reference.
 */
using System.ComponentModel.Composition;

using SellaNex.MVVM.ViewModel;

namespace SellaNex.SystemCore.Reflection
{
    public class IFWComposerAnimatedActionInfo
   {
      public const string c_strCOMPOSER_ANIMATED_ACTION_INFO_NAME = "Composer_Animated_Action";

      #region ImpactedProperties

      protected string[] m_arrImpactedProperties = null;

      public string[] ImpactedProperties
      {
         get { return m_arrImpactedProperties; }
         set
         {
            // The test compares array references, not contents, so an equal but distinct array
            // still replaces the stored one. No notification is raised.
            if (m_arrImpactedProperties != value)
            {
               m_arrImpactedProperties = value;
            }
         }
      } 
      #endregion

      public IFWComposerAnimatedActionInfo(string[] arrImpactedProperties)
      {
         ImpactedProperties = arrImpactedProperties;
      }
   }
}
