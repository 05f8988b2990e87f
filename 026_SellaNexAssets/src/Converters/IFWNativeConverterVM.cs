/*
 * Wraps a reflected static method as a converter and invokes it only when the caller supplies as
 * many parameters as the method declares.
 */
using System.Collections.Generic;
using System.Linq;
using SellaNex.SystemCore.Reflection;

namespace SellaNex.Assets.Converters
{
    public class IFWNativeConverterVM : IFWConverterVM
    {
        #region Fields

        private IFWMethodInfo _info;

        #endregion

        #region Constructor

        public IFWNativeConverterVM(IFWMethodInfo methodInfo)
        {
            _info = methodInfo;
        }

        #endregion

        public override object Convert(Dictionary<string, object> parameters)
        {

            // Only the counts are compared, not names or types; for example, Add with two entries
            // is invoked, while Add with one entry returns null. The null target means a static
            // call.
            if (_info.Parameters.Count() == parameters.Count)
            {
                    return _info.Invoke(null, parameters);
            }
            return null;
        }
    }
}
