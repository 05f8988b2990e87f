/*
 * Pairs an enumeration value with a display name taken from the IFWComposerAttribute on the enum
 * member, when one is present.
 */
using System;
using System.Collections;
using System.Reflection;
using SellaNex.Attributes;

namespace SellaNex.Composer.Common
{
    // IconifiedEnumValue returns iconified enumeration value
    public class IconifiedEnumValue : IconifiableValue
    {
        public Enum EnumValue { get; set; }

        // Constructs a IconifiedEnumValue with given enumeration value

        public IconifiedEnumValue( Enum enumValue )
        {
            EnumValue = enumValue;

            Type typ = enumValue.GetType();
            // Looks up the member by its ToString text. A value with no single named member, such
            // as an undefined number like 5, finds none and skips the attribute.
            MemberInfo[] members = typ.GetMember( enumValue.ToString() );
            if (members.Length > 0)
            {
                ArrayList alIFWComposerAttrs = new ArrayList( members[ 0 ].GetCustomAttributes( typeof( IFWComposerAttribute ), false ) );
                if (alIFWComposerAttrs != null && alIFWComposerAttrs.Count > 0)
                {
                    Name = ((IFWComposerAttribute)alIFWComposerAttrs[ 0 ]).DisplayedName;
                }
            }
            // If Name is null at this point, for example because no attribute supplied one, the
            // member's own name is used.
            if (Name == null)
            {
                Name = enumValue.ToString();
            }
        }
    }
}
