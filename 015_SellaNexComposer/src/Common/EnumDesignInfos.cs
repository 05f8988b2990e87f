/*
 * Builds, for the enum type a derived class supplies, a table from each displayable value to an
 * IconifiedEnumValue. Derived classes then attach icons through SetIconifiedEnumValue, and callers
 * read entries one at a time or as a list. The table is filled in the base constructor, so
 * EnumType is read before any derived constructor body runs and must not depend on derived state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using SellaNex.Attributes;


namespace SellaNex.Composer.Common
{
	public abstract class EnumDesignInfos
	{
		#region Properties
		public abstract Type EnumType { get; }
		#endregion Properties

		#region Attributes
		/// <summary>
		/// Keys are boxed enum values; the only entries are those the constructor kept or
		/// SetIconifiedEnumValue added.
		/// </summary>
		protected Dictionary<Enum, IconifiedEnumValue> m_dicEnumValueToIcon = new Dictionary<Enum, IconifiedEnumValue>();
		#endregion Attributes

        #region Constructors
        public EnumDesignInfos()
        {
            // A value is kept unless its first non-inherited IFWComposerAttribute has IsBrowsable
            // false; values without the attribute are kept. Add throws if two enum names share one
            // value, because the boxed keys compare equal.
            foreach (object enumValueObj in Enum.GetValues(EnumType))
            {
                ArrayList designAttribute = new ArrayList(EnumType.GetMember(enumValueObj.ToString())[0].GetCustomAttributes(typeof(IFWComposerAttribute), false));
                if (designAttribute != null && designAttribute.Count > 0)
                {
                    if (((IFWComposerAttribute)designAttribute[0]).IsBrowsable)
                    {
                        IconifiedEnumValue icEnumValue = new IconifiedEnumValue((Enum)enumValueObj);
                        m_dicEnumValueToIcon.Add((Enum)enumValueObj, icEnumValue);
                    }
                }
                else
                {
                    IconifiedEnumValue icEnumValue = new IconifiedEnumValue((Enum)enumValueObj);
                    m_dicEnumValueToIcon.Add((Enum)enumValueObj, icEnumValue);
                }
            }
        }
		#endregion Constructors

		#region Methods
		/// <summary>
		/// Updates an existing entry in place or creates a new one, so this can also add back a
		/// value the constructor left out.
		/// </summary>
		protected void SetIconifiedEnumValue(Enum enumValue, string icon, string iconOver)
		{
			if (m_dicEnumValueToIcon.ContainsKey(enumValue))
			{
				IconifiedEnumValue enumIcon = m_dicEnumValueToIcon[enumValue];
				enumIcon.Icon = icon;
				enumIcon.IconOver = iconOver;
			}
			else
			{
				IconifiedEnumValue enumIcon = new IconifiedEnumValue(enumValue);
				enumIcon.Icon = icon;
				enumIcon.IconOver = iconOver;

				m_dicEnumValueToIcon[enumValue] = enumIcon;
			}
		}
		/// <summary>
		/// Returns null for a value that was filtered out or never added.
		/// </summary>
		public IconifiedEnumValue GetIconifiedEnumValue(Enum enumValue)
		{
			if (m_dicEnumValueToIcon.ContainsKey(enumValue))
			{
				return (m_dicEnumValueToIcon[enumValue]);
			}

			return(null);
		}
        public List<IconifiedEnumValue> GetEnumValues()
		{
			List<IconifiedEnumValue> returnList = new List<IconifiedEnumValue>();
			foreach (KeyValuePair<Enum, IconifiedEnumValue> iconifiedEnumKvp in m_dicEnumValueToIcon)
			{
				returnList.Add(iconifiedEnumKvp.Value);
			}

			return (returnList);
		}
		#endregion Methods
	}
}
