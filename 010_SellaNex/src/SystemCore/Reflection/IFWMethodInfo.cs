/*
 * Abstract description of a callable method: its name, description, result type and ordered
 * parameter list. Subclasses supply Invoke. ConvertParameters maps a name-to-value dictionary onto
 * the declared parameter order, producing a positional argument array.
 */
#region

using System;
using System.Collections.Generic;
using SellaNex.Helpers;
using SellaNex.ServicesLocator.Interfaces.Logger;

#endregion

namespace SellaNex.SystemCore.Reflection
{
    public abstract class IFWMethodInfo : IFWItemInfo
    {
        #region Public properties

        public IFWTypeDescriptor ResultType { get; protected set; }
        public IFWParameterInfo[] Parameters { get; protected set; }

        public string Description { get; set; }
        public string Title { get; set; }

        #endregion

        #region Constructors

        protected IFWMethodInfo(string strName, string strDescription,
            IFWTypeDescriptor typResultType, IFWParameterInfo[] arrParameters)
            : base(strName)
        {
            Description = strDescription;
            ResultType = typResultType;
            Parameters = arrParameters;
        }

        #endregion

        #region Public methods

        public object[] ConvertParameters(Dictionary<string, object> dicParameters)
        {
            object[] arrArguments = null;

            // A null or empty dictionary gives null rather than an array, even when the method
            // declares parameters.
            if (dicParameters != null && dicParameters.Count > 0)
            {
                int i = 0;

                // Slots follow the order of Parameters, and the index advances for every
                // parameter, matched or not, so positions stay aligned. A parameter missing from
                // the dictionary leaves its slot null rather than taking DefaultValue. Dictionary
                // keys that match no parameter are ignored. Example: parameters a then b, with
                // only b supplied, give [null, converted b].
                arrArguments = new object[Parameters.Length];
                foreach (var myParam in Parameters)
                {
                    object refArgument;

                    if (dicParameters.ContainsKey(myParam.Name))
                    {
                        try
                        {
                            refArgument = IFWReflection.ConvertToType(myParam.Type,
                                dicParameters[myParam.Name]);
                        }
                        catch (Exception exc)
                        {
                            // A value that cannot be converted is logged at medium priority and
                            // replaced by the parameter's DefaultValue, so one bad value does not
                            // stop the rest from being converted.
                            IFWLoggerHelper.WriteDebugEntry(null,
                                "Error while converting value '" + dicParameters[myParam.Name]
                                + "' of parameter '" + myParam.Name
                                + "' for method '" + Name + "'\n" + exc,
                                IFWLogPriority.Medium);

                            refArgument = myParam.DefaultValue;
                        }

                        arrArguments[i] = refArgument;
                    }

                    ++i;
                }
            }
            return arrArguments;
        }

        #endregion

        #region Overridden methods
        public abstract object Invoke(object refTarget, Dictionary<string, object> dicArguments);


        #endregion
    }
}
