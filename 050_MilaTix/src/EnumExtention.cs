/*
 * Names AWS regions and turns an enum value into the text of its Description attribute, which is
 * how UtilityTransfert gets the region system name it needs.
 */
using System;
using System.ComponentModel;
using System.Reflection;

namespace MilaTix
{
    /// <summary>
    /// AWS Region Enum
    /// </summary>
    public enum AWSRegion
    {
        [Description("eu-west-1")]
        EUWest1,
        [Description("ap-southeast-2")]
        Sydney,
        [Description("ap-southeast-1")]
        Singapore,
        [Description("ap-northeast-1")]
        Tokyo,
        [Description("sa-east-1")]
        SaoPaulo,
        [Description("us-east-1")]
        USStandard,
        [Description("us-west-2")]
        Oregon,
        [Description("us-west-1")]
        NorthernCalifornia,
        [Description("eu-central-1")]
        Frankfurt,
        [Description("ap-northeast-2")]
        Seoul
    }

    /// <summary>
    /// Collection de méthodes d'extention concernant Enum
    /// </summary>
    public static class EnumExtention
    {
        /// <summary>
        /// Retourne la description d'un Enum utilisant DescriptionAttribute
        /// </summary>
        /// <typeparam name="TEnum"></typeparam>
        /// <param name="EnumValue"></param>
        /// <returns></returns>
        public static String ToDescription<TEnum>(this TEnum EnumValue) where TEnum : struct
        {
            // Boxing through object lets the generic value be cast to Enum; a TEnum that is a
            // non-enum struct fails this cast with an InvalidCastException.
            return EnumExtention.GetEnumDescription((Enum)(object)EnumValue);
        }

        private static string GetEnumDescription(Enum value)
        {
            // The member name, such as "Tokyo", finds the enum field that carries the attribute.
            FieldInfo fi = value.GetType().GetField(value.ToString());

            System.ComponentModel.DescriptionAttribute[] attributes =
                (System.ComponentModel.DescriptionAttribute[])fi.GetCustomAttributes(
                typeof(System.ComponentModel.DescriptionAttribute), false);

            // Example: AWSRegion.Tokyo returns "ap-northeast-1"; a member without the attribute
            // returns its own name.
            if (attributes != null && attributes.Length > 0)
                return attributes[0].Description;
            else
                return value.ToString();
        }
    }
}
