using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Reflection;
using SellaNex.Attributes;
using System.Reflection.Emit;

namespace SellaNex.Assets.ExternalAssets.DomainComponents
{
    public class IFWExternalAssetHelper
    {
        /// <summary>
        /// Create an enum corresponding with the enum values list specified in parameter.
        /// </summary>
        public static Type CreateEnumForList(string name, List<string> enumValues)
        {
            return CreateEnumForList(name, enumValues, null, null);
        }

        /// <summary>
        /// Create an enum corresponding with the enum values list specified in parameter.
        /// DisplayName attribute is also added on each enum value.
        /// </summary>
        public static Type CreateEnumForList(string name, List<string> enumValues, List<string> enumDisplayNames)
        {
            return CreateEnumForList(name, enumValues, enumDisplayNames, null);
        }

        /// <summary>
        /// Create an enum corresponding with the enum values list specified in parameter.
        /// DisplayName attribute is also added on each enum value.
        /// </summary>
        public static Type CreateEnumForList(string name, List<string> enumNames, List<string> enumDisplayNames, List<int> enumValues)
        {
            // Characters outside ASCII letters and digits are stripped before the suffix is added,
            // so "My Type-1" becomes "MyType1_Enum"; the same name also names the dynamic assembly
            // and module.
            string tmpEnumName = Regex.Replace(name, @"[^0-9a-zA-Z]+", "") + "_Enum";

            AppDomain tmpCurrentDomain = AppDomain.CurrentDomain;
            AssemblyName tmpAssemblyName = new AssemblyName(tmpEnumName);
            // Each call defines a new run-only dynamic assembly, so two calls with the same name
            // give two distinct enum types that do not compare equal.
            AssemblyBuilder tmpAssemblyBuilder = tmpCurrentDomain.DefineDynamicAssembly(tmpAssemblyName, AssemblyBuilderAccess.Run);
            ModuleBuilder tmpModuleBuilder = tmpAssemblyBuilder.DefineDynamicModule(tmpEnumName + "_module");
            EnumBuilder tmpEnumBuilder = tmpModuleBuilder.DefineEnum(tmpEnumName, TypeAttributes.Public, typeof(int));

            // Without explicit values, each name takes its position as its value, for example
            // three names become 0, 1 and 2.
            if (enumValues == null)
            {
                enumValues = new List<int>(enumNames.Count);
                for (int i = 0; i < enumNames.Count; i++)
                    enumValues.Add(i);
            }

            // Explicit values and display names are read by the same index as the names, so both
            // lists must be at least as long as the name list.
            for (int i = 0; i < enumNames.Count(); i++)
            {
                // A null or empty name is skipped but its index is still used up, so with default
                // values the numbering has a gap there.
                if (!string.IsNullOrEmpty(enumNames[i]))
                {
                    FieldBuilder tmpFieldBuilder = tmpEnumBuilder.DefineLiteral(enumNames[i], enumValues[i]);

                    // The attribute is built from the constructor taking a string and a bool; a
                    // display name is stored with true as the second argument.
                    if (enumDisplayNames != null)
                    {
                        // adding attribute
                        ConstructorInfo tmpPropCtor = typeof(IFWComposerAttribute).GetConstructor(new Type[] { typeof(string), typeof(bool) });
                        CustomAttributeBuilder tmpAttributeBuilder = new CustomAttributeBuilder(tmpPropCtor, new object[] { enumDisplayNames[i], true });
                        tmpFieldBuilder.SetCustomAttribute(tmpAttributeBuilder);
                    }
                }
            }
            // After CreateType the builder cannot take more literals, so every value must be
            // defined before this line.
            return tmpEnumBuilder.CreateType();
        }
    }
}
