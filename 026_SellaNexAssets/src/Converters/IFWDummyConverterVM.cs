/*
 * Serves as a placeholder converter that echoes its parameters as one "key : value" line each.
 */
using System.Collections.Generic;
using System.Text;

namespace SellaNex.Assets.Converters
{
    public class IFWDummyConverterVM : IFWConverterVM
    {
        public override object Convert(Dictionary<string, object> parameters)
        {
            var sb = new StringBuilder();
            // A null or empty dictionary gives an empty string; {"a": 1} gives "a : 1" followed by
            // a newline.
            if (parameters != null)
            {
                foreach (var param in parameters)
                {
                    sb.AppendLine(param.Key + " : " + param.Value); // pour vérifier le bon passage des paramètres
                }
            }
            return sb.ToString();
        }
    }
}
