/*
 * Parameter metadata that also records which dynamic object declared it. Apart from Owner,
 * everything is held by IFWParameterInfo, and Required defaults to true.
 */
#region

using SellaNex.SystemCore.Reflection;

#endregion

namespace SellaNex.Dynamic
{
    public class IFWDynamicParameterInfo : IFWParameterInfo
    {
        #region Public properties

        public IIFWDynamicType Owner { get; protected set; }

        #endregion

        #region Constructors

        public IFWDynamicParameterInfo(IIFWDynamicType refOwner, string strName, string strDescription,
            object refDefaultValue, IFWTypeDescriptor typType, bool refRequired = true)
            : base(strName, strDescription, refDefaultValue, typType, refRequired)
        {
            Owner = refOwner;
        }

        #endregion
    }
}
