/*
 * Turns a .NET value into JavaScript source text by testing cases in a fixed order. Primitive
 * wrappers are unwrapped, chars and strings become single-quoted literals, and booleans and
 * numbers are written directly. Enums become quoted names, dictionaries become JSON, collections
 * become array literals built recursively, data sources are written as their items, and anything
 * else falls back to JSON.
 */
using System;
using System.Globalization;
using System.Collections.Generic;
using SellaNex.SystemCore.Reflection;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Assets.Contracts;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.Assets.Attributes;
using SellaNex.Assets.Contracts.EventArgs;
using Newtonsoft.Json;
using System.Collections;
using System.Collections.Concurrent;
using System.Linq;

namespace SellaNex.Assets.ExternalAssets.Protocols.JavaScript
{
    public class IFWJavaScriptHelper
    {
        public static string Serialize(object obj)
        {
            if (obj == null)
            {
                return "null";
            }

            if (obj is IFWExternalPrimitiveObjectWrapper)
            {
                obj = (obj as IFWExternalPrimitiveObjectWrapper).Value;
            }

            if (obj is char)
            {
                obj = obj.ToString();
            }

            if (obj is string)
            {
                var s = obj as string;
                // Backslashes must be doubled first; doing it later would also double the
                // backslashes added by the other escapes. For example, a'b becomes 'a\'b'.
                s = s.Replace(@"\", @"\\");
                s = s.Replace(@"'", @"\'");
                s = s.Replace("\a", @"\a");
                s = s.Replace("\b", @"\b");
                s = s.Replace("\f", @"\f");
                s = s.Replace("\n", @"\n");
                s = s.Replace("\r", @"\r");
                s = s.Replace("\t", @"\t");
                s = s.Replace("\v", @"\v");
                s = s.Replace("\0", @"\0");
                return "'" + s + "'";
            }
            else if (obj is bool)
            {
                // Written in lowercase as JavaScript expects, whereas bool.ToString gives True or
                // False.
                if (((bool)obj).Equals(true))
                    return "true";
                else
                    return "false";
            }
            else if (obj is double)
            {
                // Invariant culture keeps a dot as the decimal separator, so 1.5 stays 1.5 under
                // any current culture.
                return ((double)obj).ToString(CultureInfo.InvariantCulture);
            }
            else if (obj is float)
            {
                return ((float)obj).ToString(CultureInfo.InvariantCulture);
            }
            else if (obj.GetType().IsPrimitive)
            {
                // Chars never reach this branch, because they were turned into strings above.
                return obj.ToString();
            }
            else if(obj.GetType().IsEnum)
            {
                return "'" + obj.ToString() + "'";
            }
            else if (IFWTypeHelper.CheckIsDictionary(obj.GetType()))
            {
                // Tested before the collection branch, so a type that passes both checks is
                // written as a JSON object rather than as an array.
                return JsonConvert.SerializeObject(obj);
            }
            else if (IFWTypeHelper.CheckIsCollection(obj.GetType()))
            {
                string ret = "[";

                bool firstDone = false;
                // Items are serialized recursively and joined with commas, so a list of 1, "a" and
                // null gives [1,'a',null].
                foreach (object itm in obj as IEnumerable)
                {
                    if (!firstDone)
                        firstDone = true;
                    else
                        ret += ',';

                    ret += IFWJavaScriptHelper.Serialize(itm);
                }
                ret += ']';

                return ret;
            }
            else if (obj is IIFWDataSourceContract)
            {
                IIFWDataSourceContract sourceContract = obj as IIFWDataSourceContract;

                // Reads every item, starting at StartIndex, for Count items. With the data-source
                // wrappers in this code, an empty source returns null from GetData and so
                // serializes as null.
                return Serialize(sourceContract.GetData(sourceContract.StartIndex, sourceContract.Count));
            }

            return JsonConvert.SerializeObject(obj);
        }
    }
}
