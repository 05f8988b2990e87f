using System.ComponentModel;
using SellaNex.Attributes;

namespace SellaNex.Common
{
    /// <summary>
    /// Represents a computer keyboard language layout.
    /// </summary>
    public enum IFWKeyboardLanguage
    {
        /// <summary>
        /// Undefined language.
        /// </summary>
        Undefined,

        /// <summary>
        /// Arabic language.
        /// </summary>
        [Description("ms-Arabic (101)"), IFWEnumDisplayName("Arabic")]
        Arabic,

        /// <summary>
        /// Canadian language.
        /// </summary>
        [Description("ms-Canadian Multilingual Standard"), IFWEnumDisplayName("Canadian")]
        Canadian,

        /// <summary>
        /// Chinese language (Bopomofo).
        /// </summary>
        [Description("ms-Chinese Bopomofo IME"), IFWEnumDisplayName("Chinese Bopomofo")]
        ChineseBopomofo,

        /// <summary>
        /// Chinese language (ChaJei)
        /// </summary>
        [Description("ms-Chinese ChaJei IME"), IFWEnumDisplayName("Chinese ChaJei")]
        ChineseChaJei,

        /// <summary>
        /// Croatian language.
        /// </summary>
        /// <remarks>
        /// This layout is based on a Standard US-English keyboard.
        /// To access Croatian language characters, use shortcut <i>alt</i>+ &lt; keyboard keys &gt;.
        /// </remarks>
        [Description("croatian"), IFWEnumDisplayName("Croatian")]
        Croatian,

        /// <summary>
        /// Danish language.
        /// </summary>
        [Description("ms-Danish"), IFWEnumDisplayName("Danish")]
        Danish,

        /// <summary>
        /// Dutch language.
        /// </summary>
        [Description("ms-Dutch"), IFWEnumDisplayName("Dutch")]
        Dutch,

        /// <summary>
        /// Finnish language.
        /// </summary>
        [Description("ms-Finnish"), IFWEnumDisplayName("Finnish")]
        Finnish,

        /// <summary>
        /// French language.
        /// </summary>
        [Description("ms-French"), IFWEnumDisplayName("French")]
        French,

        /// <summary>
        /// German language.
        /// </summary>
        [Description("ms-German"), IFWEnumDisplayName("German")]
        German,

        /// <summary>
        /// Hebrew language.
        /// </summary>
        [Description("ms-Hebrew"), IFWEnumDisplayName("Hebrew")]
        Hebrew,

        /// <summary>
        /// Hindi Traditional language.
        /// </summary>
        [Description("ms-Hindi Traditional"), IFWEnumDisplayName("Hindi Traditional")]
        Hindi,

        /// <summary>
        /// Hungarian language.
        /// </summary>
        [Description("ms-Hungarian"), IFWEnumDisplayName("Hungarian")]
        Hungarian,

        /// <summary>
        /// Italian language.
        /// </summary>
        [Description("ms-Italian"), IFWEnumDisplayName("Italian")]
        Italian,

        /// <summary>
        /// Japanese language (Hiragana).
        /// </summary>
        [Description("ms-Japanese Hiragana"), IFWEnumDisplayName("Japanese Hiragana")]
        JapaneseHiragana,

        /// <summary>
        /// Korean language.
        /// </summary>
        [Description("ms-Korean"), IFWEnumDisplayName("Korean")]
        Korean,

        /// <summary>
        /// Latin American language.
        /// </summary>
        [Description("ms-Latin American"), IFWEnumDisplayName("Latin American")]
        LatinAmerican,

        /// <summary>
        /// Lithuanian language.
        /// </summary>
        [Description("ms-Lithuanian"), IFWEnumDisplayName("Lithuanian")]
        Lithuanian,

        /// <summary>
        /// Local language (language of the computer).
        /// </summary>
        Local,

        /// <summary>
        /// Norwegian language.
        /// </summary>
        [Description("ms-Norwegian"), IFWEnumDisplayName("Norwegian")]
        Norwegian,

        /// <summary>
        /// Persian language.
        /// </summary>
        [Description("ms-Persian"), IFWEnumDisplayName("Persian")]
        Persian,

        /// <summary>
        /// Polish language.
        /// </summary>
        [Description("ms-Polish (214)"), IFWEnumDisplayName("Polish")]
        Polish,

        /// <summary>
        /// Portuguese language.
        /// </summary>
        [Description("ms-Portuguese"), IFWEnumDisplayName("Portuguese")]
        Portuguese,

        /// <summary>
        /// Portuguese Brazilian language.
        /// </summary>
        [Description("ms-Portuguese (Brazilian ABNT)"), IFWEnumDisplayName("Portuguese Brazilian")]
        PortugueseBrazilian,

        /// <summary>
        /// Romanian language.
        /// </summary>
        [Description("ms-Romanian (Standard)"), IFWEnumDisplayName("Romanian")]
        Romanian,

        /// <summary>
        /// Russian language.
        /// </summary>
        [Description("ms-Russian"), IFWEnumDisplayName("Russian")]
        Russian,

        /// <summary>
        /// Slovak language.
        /// </summary>
        [Description("ms-Slovak"), IFWEnumDisplayName("Slovak")]
        Slovak,

        /// <summary>
        /// Spanish language.
        /// </summary>
        [Description("ms-Spanish"), IFWEnumDisplayName("Spanish")]
        Spanish,

        /// <summary>
        /// Swedish language.
        /// </summary>
        [Description("ms-Swedish"), IFWEnumDisplayName("Swedish")]
        Swedish,

        /// <summary>
        /// Swiss German language.
        /// </summary>
        [Description("ms-Swiss German"), IFWEnumDisplayName("Swiss German")]
        SwissGerman,

        /// <summary>
        /// Thai Pattachote language.
        /// </summary>
        [Description("ms-Thai Pattachote"), IFWEnumDisplayName("Thai Pattachote")]
        ThaiPattachote,

        /// <summary>
        /// Turkish language.
        /// </summary>
        [Description("ms-Turkish F"), IFWEnumDisplayName("Turkish")]
        Turkish,

        /// <summary>
        /// US International language.
        /// </summary>
        [Description("ms-US-International"), IFWEnumDisplayName("US International")]
        USInternational,

        /// <summary>
        /// United Kingdom language.
        /// </summary>
        [Description("ms-United Kingdom"), IFWEnumDisplayName("United Kingdom")]
        UnitedKingdom
    }
}
