/*
 * Static reflection helpers for the rest of the program. They read and write public instance
 * properties by case-insensitive name or by slash-separated path, and convert values to a target
 * type. They also build descriptive lists of a type's properties, events and methods, and inspect
 * assembly files and their embedded resources. SetValueOfProperty passes each non-null value
 * through ConvertToType before assigning it. The three list builders share
 * GetApplicableTypesForReflection to choose which types to scan, then wrap each reflected member
 * in a Reflection info object, filling its metadata from attributes through
 * TryRegisterComposerInfo and the metadata-attribute loops. The class keeps no state, so its
 * methods can be called in any order and from any thread.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Collections;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Diagnostics;
using System.Resources;
using System.Threading;
using SellaNex.Helpers;
using SellaNex.Common;
using SellaNex.MVVM.ViewModel.Attributes;
using System.ComponentModel;
using System.Xml.Linq;
using System.Management;
using Microsoft.Win32;
using SellaNex.ServicesLocator.Interfaces.Logger;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Attributes;

namespace SellaNex.SystemCore
{
    /// <summary>
    /// Every member is static and nothing is cached, so each call reads reflection data again from
    /// the runtime type it is given.
    /// </summary>
    public class IFWReflection
    {
        #region Property methods

        /// <summary>
        /// Looks the property up on the runtime type, ignoring case, so "name" and "Name" both
        /// match. If two public properties differ only by case, GetProperty throws
        /// AmbiguousMatchException. A null object, an unknown property and a property whose value
        /// is null all give null, so callers cannot tell these cases apart. Exceptions thrown by
        /// the getter are not caught here.
        /// </summary>
        public static object GetValueOfProperty(object refObject, string strPropertyName)
        {
            if (refObject != null)
            {
                // Recuperation des caracteristiques de l'objet
                Type typObjectType = refObject.GetType();
                PropertyInfo refObjectProperty = typObjectType.GetProperty(strPropertyName, BindingFlags.IgnoreCase | BindingFlags.Public | BindingFlags.Instance);

                // Recuperation de la valeur de la propriete
                if (refObjectProperty != null)
                    return refObjectProperty.GetValue(refObject, null);
            }
            return null;
        }

        /// <summary>
        /// Walks a path such as "Order/Customer/Name": each segment is looked up, ignoring case, on
        /// the runtime type of the previous segment's value. For example, if Customer is null, the
        /// walk stops there and null is returned instead of throwing.
        /// </summary>
        public static object GetValueOfPropertyFromPath(object refObject, string strPropertyPath)
        {
            if (String.IsNullOrEmpty(strPropertyPath))
                return null;

            var arrProperties = strPropertyPath.Split('/');
            int nPropertiesCount = arrProperties.Count();

            // Testing refObject in the loop condition ends the walk as soon as any step yields
            // null, and returns null at once for a null starting object.
            for (int n = 0; refObject != null && n < nPropertiesCount; n++)
            {
                // Recuperation des caracteristiques de l'objet
                Type typObjectType = refObject.GetType();
                string strPropertyName = arrProperties[n];
                PropertyInfo refObjectProperty = typObjectType.GetProperty(strPropertyName, BindingFlags.IgnoreCase | BindingFlags.Public | BindingFlags.Instance);

                // Recuperation de la valeur de la propriete
                if (refObjectProperty != null)
                    refObject = refObjectProperty.GetValue(refObject, null);
                else
                    refObject = null;
            }
            return refObject;
        }

        /// <summary>
        /// Same lookup as GetValueOfProperty, but success is reported separately from the value.
        /// True with a null value means the property exists and its getter returned null. An
        /// ambiguous name, a null name or an exception from the getter is swallowed and reported as
        /// false.
        /// </summary>
        public static bool TryGetValueOfProperty(object refObject, string strPropertyName, out object value)
        {
            // The out parameter must be assigned before any return, including the paths through
            // the catch block.
            value = null;
            if (refObject != null)
            {
                try
                {
                    Type typObjectType = refObject.GetType();
                    PropertyInfo refObjectProperty = typObjectType.GetProperty(strPropertyName, BindingFlags.IgnoreCase | BindingFlags.Public | BindingFlags.Instance);

                    if (refObjectProperty != null)
                    {
                        value = refObjectProperty.GetValue(refObject, null);
                        return true;
                    }
                }
                catch(Exception)
                {
                    return false;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns true only when the property was found and a value was actually assigned.
        /// Non-null values go through ConvertToType first, so a string such as "42" can be assigned
        /// to a numeric property. A null conversion result returns false without touching the
        /// property. Any exception, whether from conversion or from the setter, is logged at medium
        /// priority and turned into false.
        /// </summary>
        public static bool SetValueOfProperty(object refObject, string strPropertyName, object refValue)
        {
            if (refObject == null)
                return false;

            try
            {
                // Recuperation des caracteristiques de l'objet
                Type typObjectType = refObject.GetType();
                PropertyInfo refObjectProperty = typObjectType.GetProperty(strPropertyName, BindingFlags.IgnoreCase | BindingFlags.Public | BindingFlags.Instance);

                // Verification que la propriete existe
                if (refObjectProperty == null)
                    return false;

                // A null value bypasses ConvertToType and is handed straight to the setter.
                if (refValue == null)
                {
                    refObjectProperty.SetValue(refObject, null, null);
                    return true;
                }

                // Conversion de la valeur de la propriete d'entree
                object refConvertedValue = ConvertToType(refObjectProperty.PropertyType, refValue);

                // ConvertToType returns null, for example, when an empty string is converted to a
                // reference type. The property then keeps its old value.
                if (refConvertedValue != null)
                {
                    // Affectation de la valeur a la propriete
                    refObjectProperty.SetValue(refObject, refConvertedValue, null);
                    return true;
                }
            }
            catch (Exception refException)
            {
                IFWLoggerHelper.WriteErrorEntry(null, "Error setting value", refException, IFWLogPriority.Medium);
            }
            return false;
        }

        /// <summary>
        /// Returns the source unchanged when it is already an instance of the target type.
        /// Otherwise it tries four strategies in order: XML deserialization for IIFWXmlSerializable
        /// types, a TypeConverter, ToString for string targets, and finally Convert.ChangeType. The
        /// converter step uses the invariant culture, but Convert.ChangeType uses the current
        /// thread culture. So "1.5" can convert differently depending on which step handles it.
        /// Exceptions from the last step propagate to the caller.
        /// </summary>
        public static object ConvertToType(Type typTargetType, object objSourceValue)
        {
            bool bIsDone = false;
            object objConvertedValue = objSourceValue;

            // null value: default value of the target type
            if (objSourceValue == null)
            {
                // Reference types get null. Value types get a freshly created default, for example
                // 0 for int or false for bool.
                if (typTargetType.IsClass || typTargetType.IsInterface || typTargetType.IsArray)
                    return null;

                return Activator.CreateInstance(typTargetType);
            }

            //si la valeur n'est pas une instance du type de la propriété, on tente de la convertir
            if (!typTargetType.IsInstanceOfType(objSourceValue))
            {
                #region 0. si type IIFWSerializable
                // The source's ToString() must be well-formed XML for Deserialize to run. If
                // parsing or deserializing fails and no converter exists for the type, the new,
                // still-empty instance is returned anyway. If a converter does exist, conversion
                // continues with the later steps. Activator.CreateInstance needs a public
                // parameterless constructor and throws out of this method without one.
                if (IFWTypeHelper.IsInheritingType(typTargetType, typeof(IIFWXmlSerializable)))
                {
                    var toConvert = Activator.CreateInstance(typTargetType);
                    var bDeserializeSuccess = false;
                    try
                    {
                        XElement input = XElement.Parse(objSourceValue.ToString());
                        (toConvert as IIFWXmlSerializable).Deserialize(input);
                        bDeserializeSuccess = true;
                    }
                    catch (Exception ex)
                    {
                        //l'objet source n'est pas du xml valide
                        IFWLoggerHelper.WriteDebugEntry(null, "Error deserializing IIFWXmlSerializable. \n" + ex, IFWLogPriority.Medium);
                    }
                    //si le IFWXmlSerializable est associé à un converter, on sort de la méthode
                    //sinon, on tente une conversion dans les autres types
                    if (bDeserializeSuccess || IFWTypeConverter.GetConverter(typTargetType) == null)
                        return toConvert;
                }
                #endregion

                #region 1. conversion avec un TypeConverter
                // The converter is used only if it accepts the source's runtime type. A converter
                // that cannot read, for example, an int source falls through to the string check
                // and the standard conversion.
                TypeConverter refConverter = IFWTypeConverter.GetConverter(typTargetType);
                if (refConverter != null && refConverter.CanConvertFrom(objSourceValue.GetType()))
                {
                    objConvertedValue = refConverter.ConvertFrom(null, CultureInfo.InvariantCulture, objSourceValue);
                    bIsDone = true;
                }
                else if (typTargetType == typeof(string)) //tous les types peuvent etre convertis en type "StringType"
                {
                    objConvertedValue = objSourceValue.ToString();
                    bIsDone = true;
                }
                #endregion

                #region 2. conversion standard
                if (!bIsDone)
                {
                    // Cas du parsing des chaines vides
                    var strValue = objSourceValue as string;
                    // An empty string aimed at a class, interface or array gives null. A
                    // value-type target such as int still reaches Convert.ChangeType with the
                    // empty string.
                    if (strValue == "") // facilitate number managment
                    {
                        if (typTargetType.IsClass || typTargetType.IsInterface || typTargetType.IsArray)
                            return null;
                    }

                    // Conversion standard entre les differents types
                    objConvertedValue = Convert.ChangeType(objSourceValue, typTargetType);
                }
                #endregion
            }
            return objConvertedValue;
        }

        /// <summary>
        /// Only an explicit descriptor carries a concrete Type to convert to. Any other descriptor,
        /// or null, returns the source value unchanged.
        /// </summary>
        public static object ConvertToType(Reflection.IFWTypeDescriptor typTargetType, object objSourceValue)
        {
            var explicitDescriptor = typTargetType as Reflection.IFWExplicitTypeDescriptor;
            if (explicitDescriptor != null)
                return ConvertToType(explicitDescriptor.Type, objSourceValue);
            else
                return objSourceValue;
        }

        #endregion

        #region Property type methods

        /// <summary>
        /// Unlike the value helpers, this lookup uses the default binding: the name must match
        /// exactly, including case, and public static properties are found too. It returns the
        /// declared property type, not the runtime type of the current value.
        /// </summary>
        public static Type GetType(object refObject, string strPropertyName)
        {
            if (refObject == null)
                return null;

            // Recuperation des caracteristiques de l'objet
            Type refObjectType = refObject.GetType();
            PropertyInfo refObjectProperty = refObjectType.GetProperty(strPropertyName);

            if (refObjectProperty == null)
                return null;

            return refObjectProperty.PropertyType;
        }

        #endregion

        #region Generic
        /// <summary>
        /// Closes a generic definition that has exactly one type parameter. For example,
        /// typeof(List&lt;&gt;) with typeof(string) gives List&lt;string&gt;. A constructor
        /// matching refArguments is then chosen, and the result is cast to T. A definition with
        /// more type parameters makes MakeGenericType throw, and a result that is not a T makes the
        /// cast throw.
        /// </summary>
        public static T CreateGeneric<T>(Type refGenericType, Type refInnerType, params object[] refArguments)
        {
            Type refCustomType = refGenericType.MakeGenericType(new Type[] { refInnerType });
            return (T)Activator.CreateInstance(refCustomType, refArguments);
        }
        #endregion

        #region Attribute methods

        /// <summary>
        /// Reads only attributes placed on the object's runtime type, not on its members. It
        /// returns the first element reflection reports, or null when there is none or the object
        /// is null.
        /// </summary>
        public static object GetAttribute(object refObject, Type refAttributeType, bool bInherit = true)
        {
            if (refObject != null)
            {
                // Recuperation des caracteristiques de l'objet
                Type refType = refObject.GetType();
                object[] arrAttributes = refType.GetCustomAttributes(refAttributeType, bInherit);
                if (arrAttributes.Count() > 0)
                    return arrAttributes[0];
            }
            return null;
        }

        #endregion

        #region Reflexion methods

        /// <summary>
        /// These instance overloads forward the runtime type to the Type overloads below, so a null
        /// instance throws NullReferenceException.
        /// </summary>
        public static List<Reflection.IFWTypePropertyInfo> ListAllProperties(object refObject)
        {
            return ListAllProperties(refObject.GetType());
        }

        public static List<Reflection.IFWTypeEventInfo> ListAllEvents(object refObject)
        {
            return ListAllEvents(refObject.GetType());
        }

        public static List<Reflection.IFWTypeMethodInfo> ListAllMethods(object refObject)
        {
            return ListAllMethods(refObject.GetType());
        }

        #region Events

        /// <summary>
        /// Extract all events available on the given type.
        /// </summary>
        /// <param name="typType">Type to inspect.</param>
        /// <returns>Events list.</returns>
        public static List<Reflection.IFWTypeEventInfo> ListAllEvents(Type typType)
        {
            // No duplicates are removed. An event declared on two scanned interfaces appears once
            // for each.
            List<Reflection.IFWTypeEventInfo> lstEvents = new List<Reflection.IFWTypeEventInfo>();

            IEnumerable<Type> typTypes = GetApplicableTypesForReflection(typType);

            foreach (Type type in typTypes)
            {
                EventInfo[] arrEvents = type.GetEvents();

                foreach (EventInfo refInfo in arrEvents)
                {
                    Reflection.IFWTypeEventInfo refEventInfo = GetEventInfo(refInfo);
                    if (refEventInfo != null)
                        lstEvents.Add(refEventInfo);
                }
            }

            return lstEvents;
        }

        /// <summary>
        /// Matching is case-sensitive and limited to public events. An unknown name gives null
        /// instead of throwing.
        /// </summary>
        public static Reflection.IFWTypeEventInfo GetEventInfo(Type typType, string strEventName)
        {
            EventInfo refInfo = typType.GetEvent(strEventName);
            if (refInfo == null)
                return null;

            return GetEventInfo(refInfo);
        }

        public static Reflection.IFWTypeEventInfo GetEventInfo(object refInstance, string strEventName)
        {
            return GetEventInfo(refInstance.GetType(), strEventName);
        }

        /// <summary>
        /// Produces the event description from IFWViewModelInterfaceEventAttribute, or an empty
        /// string without it. Composer metadata is registered first, then each
        /// IFWViewModelInterfaceMetaDataAttribute under its own name. For events and properties,
        /// reflection ignores the inherit flag, so only attributes declared on this exact member
        /// are read.
        /// </summary>
        public static Reflection.IFWTypeEventInfo GetEventInfo(EventInfo refInfo)
        {
            if (refInfo == null)
                return null;

            string strDescription = "";
            string strName = refInfo.Name;

            var descriptionAttribute = refInfo.GetCustomAttributes(typeof(IFWViewModelInterfaceEventAttribute), true).FirstOrDefault() as IFWViewModelInterfaceEventAttribute;
            if (descriptionAttribute != null)
                strDescription = descriptionAttribute.Description;

            Type typEventHandlerType = refInfo.EventHandlerType;

            Reflection.IFWTypeEventInfo refEventInfo = new Reflection.IFWTypeEventInfo(strName, strDescription, typEventHandlerType, refInfo);

            TryRegisterComposerInfo(refEventInfo, strName, refInfo);
            
            object[] arrMetaData = refInfo.GetCustomAttributes(typeof(IFWViewModelInterfaceMetaDataAttribute), true);
            foreach (var attr in arrMetaData)
            {
                var refMetaDataAttribute = attr as IFWViewModelInterfaceMetaDataAttribute;
                if (refMetaDataAttribute != null)
                    refEventInfo.RegisterMetadata(refMetaDataAttribute.Name, refMetaDataAttribute.Value);
            }

            return refEventInfo;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Extract all methods available on the given type.
        /// </summary>
        /// <param name="typType">Type to inspect.</param>
        /// <returns>Methods list.</returns>
        public static List<Reflection.IFWTypeMethodInfo> ListAllMethods(Type typType)
        {
            // For a class, GetMethods also returns property accessors such as get_Name, event add
            // and remove methods, and inherited Object methods such as ToString. All of them end
            // up in the list. Generic methods are included here, unlike in GetMethodInfo(Type,
            // string).
            List<Reflection.IFWTypeMethodInfo> lstMethods = new List<Reflection.IFWTypeMethodInfo>();

            IEnumerable<Type> typTypes = GetApplicableTypesForReflection(typType);

            foreach (Type type in typTypes)
            {
                MethodInfo[] arrMethods = type.GetMethods();

                foreach (MethodInfo refInfo in arrMethods)
                {
                    Reflection.IFWTypeMethodInfo refEventInfo = GetMethodInfo(refInfo);
                    if (refEventInfo != null)
                        lstMethods.Add(refEventInfo);
                }
            }

            return lstMethods;
        }

        /// <summary>
        /// Type.GetMethod(string) throws AmbiguousMatchException when the name is overloaded.
        /// Generic methods are rejected with null.
        /// </summary>
        public static Reflection.IFWTypeMethodInfo GetMethodInfo(Type typType, string strMethodName)
        {
            MethodInfo refInfo = typType.GetMethod(strMethodName);
            if (refInfo == null || refInfo.IsGenericMethod)
                return null;

            return GetMethodInfo(refInfo);
        }

        public static Reflection.IFWTypeMethodInfo GetMethodInfo(object refInstance, string strMethodName)
        {
            return GetMethodInfo(refInstance.GetType(), strMethodName);
        }

        /// <summary>
        /// Parameters are built first, in declaration order, because the method info constructor
        /// takes the finished array. nParameterId fills it position by position. Method-level
        /// composer data and metadata are registered only after the method object exists.
        /// </summary>
        public static Reflection.IFWTypeMethodInfo GetMethodInfo(MethodInfo refInfo)
        {
            if (refInfo == null)
                return null;

            string strDescription = "";
            string strName = "";
            Type typReturnType;

            ParameterInfo[] arrParameterInfos = refInfo.GetParameters();
            Reflection.IFWTypeParameterInfo[] arrParameters = new Reflection.IFWTypeParameterInfo[arrParameterInfos.Length];

            strName = refInfo.Name;

            var refMethodAttribute = refInfo.GetCustomAttributes(typeof(IFWViewModelInterfaceMethodAttribute), true).FirstOrDefault() as IFWViewModelInterfaceMethodAttribute;
            if (refMethodAttribute != null)
                strDescription = refMethodAttribute.Description;

            typReturnType = refInfo.ReturnType;

            // Liste des arguments de la methode
            int nParameterId = 0;
            foreach (ParameterInfo refParameter in arrParameterInfos)
            {
                string strParameterName = refParameter.Name;
                string strParameterDescription = "";
                Object objParameterDefaultValue = null;

                // A default value comes only from the argument attribute, computed for the
                // parameter's type. Without that attribute, the default stays null even if the C#
                // parameter is optional.
                var refParameterAttribute = refParameter.GetCustomAttributes(typeof(IFWViewModelInterfaceMethodArgumentAttribute), true).FirstOrDefault() as IFWViewModelInterfaceMethodArgumentAttribute;
                if (refParameterAttribute != null)
                {
                    strParameterDescription = refParameterAttribute.Description;
                    objParameterDefaultValue = refParameterAttribute.GetDefaultValue(refParameter.ParameterType);
                }

                Type typParameterType = refParameter.ParameterType;

                Reflection.IFWTypeParameterInfo refParameterInfo = new Reflection.IFWTypeParameterInfo(strParameterName, strParameterDescription, objParameterDefaultValue, typParameterType, refParameter);

                // Metadata attributes are read from the parameter itself.
                var arrParameterMetaData = refParameter.GetCustomAttributes(typeof(IFWViewModelInterfaceMetaDataAttribute), true);
                foreach (var attr in arrParameterMetaData)
                {
                    var refMetaDataAttribute = attr as IFWViewModelInterfaceMetaDataAttribute;
                    if (refMetaDataAttribute != null)
                        refParameterInfo.RegisterMetadata(refMetaDataAttribute.Name, refMetaDataAttribute.Value);
                }

                // Because refParameter is a ParameterInfo, this resolves to the parameter
                // overload, which can also register the "Composer_Parameter" role.
                TryRegisterComposerInfo(refParameterInfo, strParameterName, refParameter);

                arrParameters[nParameterId++] = refParameterInfo;
            }

            Reflection.IFWTypeMethodInfo refMethodInfo = new Reflection.IFWTypeMethodInfo(strName, strDescription, typReturnType, arrParameters, refInfo);

            TryRegisterComposerInfo(refMethodInfo, strName, refInfo);
            
            var arrMetaData = refInfo.GetCustomAttributes(typeof(IFWViewModelInterfaceMetaDataAttribute), true);
            foreach (var attr in arrMetaData)
            {
                var refMetaDataAttribute = attr as IFWViewModelInterfaceMetaDataAttribute;
                if (refMetaDataAttribute != null)
                    refMethodInfo.RegisterMetadata(refMetaDataAttribute.Name, refMetaDataAttribute.Value);
            }

            return refMethodInfo;
        }

        #endregion

        #region Variables

        /// <summary>
        /// Extract all properties avaialble on the given type.
        /// </summary>
        /// <param name="typType">Type to inspect.</param>
        /// <returns>Properties list.</returns>
        public static List<Reflection.IFWTypePropertyInfo> ListAllProperties(Type typType)
        {
            // TypeDescriptor can report properties that have no CLR counterpart on the type. Those
            // are skipped by the GetProperty check below, so only real public properties are
            // listed.
            List<Reflection.IFWTypePropertyInfo> lstPropertyInfos = new List<Reflection.IFWTypePropertyInfo>();

            IEnumerable<Type> typTypes = GetApplicableTypesForReflection(typType);

            foreach (Type type in typTypes)
            {
                var refPropertyDescritors = TypeDescriptor.GetProperties(type);

                foreach (PropertyDescriptor refDescriptor in refPropertyDescritors)
                {
                    Type refPropertyType = null;

                    string strName = refDescriptor.Name;

                    // The type comes from the descriptor, not from PropertyInfo.PropertyType. A
                    // custom type descriptor could therefore report a different type.
                    refPropertyType = refDescriptor.PropertyType;
                    PropertyInfo refPropertyInfo = type.GetProperty(strName);
                    if (refPropertyInfo == null)
                        continue;

                    // Readability and writability reflect public accessors only. A property with a
                    // private setter is listed as readable but not writable.
                    Reflection.IFWTypePropertyInfo refIFWProperty = new Reflection.IFWTypePropertyInfo(strName, refPropertyType, refPropertyInfo.GetGetMethod() != null, refPropertyInfo.GetSetMethod() != null, refPropertyInfo, refDescriptor);

                    TryRegisterComposerInfo(refIFWProperty, strName, refPropertyInfo);

                    #region Meta data

                    var arrMetaData = refPropertyInfo.GetCustomAttributes(typeof(IFWViewModelInterfaceMetaDataAttribute), true);
                    foreach (var attr in arrMetaData)
                    {
                        var refMetaDataAttribute = attr as IFWViewModelInterfaceMetaDataAttribute;
                        if (refMetaDataAttribute != null)
                            refIFWProperty.RegisterMetadata(refMetaDataAttribute.Name, refMetaDataAttribute.Value);
                    }

                    #endregion

                    lstPropertyInfos.Add(refIFWProperty);
                }
            }

            return lstPropertyInfos;
        }
        
        #endregion

        #region Shared methods

        /// <summary>
        /// Does nothing unless the member carries IFWComposerAttribute. A range or animated-action
        /// attribute on its own is ignored. Otherwise it registers an IFWComposerInfo under
        /// "Composer", including a range constraint (min, max, precision) when one is present, plus
        /// the impacted properties under "Composer_Animated_Action". The keys are literal strings,
        /// so any reader must use the same spelling.
        /// </summary>
        public static void TryRegisterComposerInfo(Reflection.IFWItemInfo refItemInfo, string strName, MemberInfo refMemberInfo)
        {
            var refComposerAttr = refMemberInfo.GetCustomAttributes(typeof(IFWComposerAttribute), true).FirstOrDefault() as IFWComposerAttribute;
            if (refComposerAttr != null)
            {
                Reflection.IFWAbstractComposerConstraintInfo refComposerConstraintInfo = null;

                var refComposerRangeConstraintAttr = refMemberInfo.GetCustomAttributes(typeof(IFWComposerRangeConstraintAttribute), true).FirstOrDefault() as IFWComposerRangeConstraintAttribute;
                if (refComposerRangeConstraintAttr != null)
                {
                    refComposerConstraintInfo = new Reflection.IFWComposerRangeConstraintInfo(refComposerRangeConstraintAttr.Min, refComposerRangeConstraintAttr.Max, refComposerRangeConstraintAttr.Precision);
                }

                Reflection.IFWComposerInfo refComposerInfo = new Reflection.IFWComposerInfo(strName, refComposerAttr.Description, refComposerAttr.DisplayedName, refComposerAttr.Category, refComposerAttr.SubCategory, refComposerAttr.OldCategory, refComposerAttr.Family, refComposerAttr.Role, refComposerAttr.IsBrowsable, refComposerAttr.IsReadOnly, refComposerConstraintInfo);

                refItemInfo.RegisterMetadata("Composer", refComposerInfo);

                var refComposerAnimatedActionAttr = refMemberInfo.GetCustomAttributes(typeof(IFWComposerAnimatedActionAttribute), true).FirstOrDefault() as IFWComposerAnimatedActionAttribute;
                if (refComposerAnimatedActionAttr != null)
                {
                    Reflection.IFWComposerAnimatedActionInfo refComposerAnimatedActionInfo = new Reflection.IFWComposerAnimatedActionInfo(refComposerAnimatedActionAttr.ImpactedProperties);

                    refItemInfo.RegisterMetadata("Composer_Animated_Action", refComposerAnimatedActionInfo);
                }
            }
        }

        /// <summary>
        /// Mirrors the member overload, including the rule that nothing happens without
        /// IFWComposerAttribute. Instead of animated-action data, it registers the parameter's role
        /// under "Composer_Parameter".
        /// </summary>
        public static void TryRegisterComposerInfo(Reflection.IFWItemInfo refItemInfo, string strName, ParameterInfo refParameterInfo)
        {
            var refComposerAttr = refParameterInfo.GetCustomAttributes(typeof(IFWComposerAttribute), true).FirstOrDefault() as IFWComposerAttribute;
            if (refComposerAttr != null)
            {
                Reflection.IFWAbstractComposerConstraintInfo refComposerConstraintInfo = null;

                var refComposerRangeConstraintAttr = refParameterInfo.GetCustomAttributes(typeof(IFWComposerRangeConstraintAttribute), true).FirstOrDefault() as IFWComposerRangeConstraintAttribute;
                if (refComposerRangeConstraintAttr != null)
                {
                    refComposerConstraintInfo = new Reflection.IFWComposerRangeConstraintInfo(refComposerRangeConstraintAttr.Min, refComposerRangeConstraintAttr.Max, refComposerRangeConstraintAttr.Precision);
                }

                Reflection.IFWComposerInfo refComposerInfo = new Reflection.IFWComposerInfo(strName, refComposerAttr.Description, refComposerAttr.DisplayedName, refComposerAttr.Category, refComposerAttr.SubCategory, refComposerAttr.OldCategory, refComposerAttr.Family, refComposerAttr.Role, refComposerAttr.IsBrowsable, refComposerAttr.IsReadOnly, refComposerConstraintInfo);

                refItemInfo.RegisterMetadata("Composer", refComposerInfo);

                var refComposerParameterAttr = refParameterInfo.GetCustomAttributes(typeof(IFWComposerParameterAttribute), true).FirstOrDefault() as IFWComposerParameterAttribute;
                if (refComposerParameterAttr != null)
                {
                    Reflection.IFWComposerParameterInfo refComposerParameterInfo = new Reflection.IFWComposerParameterInfo(refComposerParameterAttr.Role);
                    refItemInfo.RegisterMetadata("Composer_Parameter", refComposerParameterInfo);
                }
            }
        }
        
        #endregion

        #endregion

        #region Package methods
        
        /// <summary>
        /// Indicate if this is a .Net assembly
        /// </summary>
        /// <param name="strAssemblyPath">Path of assembly</param>
        /// <param name="refDotNetAssembly">Assembly if found</param>
        /// <param name="refServicesLocator">ServiceLocator (optional)</param>
        /// <returns></returns>
        public static bool IsDotNetAssembly(string strAssemblyPath, out Assembly refDotNetAssembly, IIFWServicesLocator refServicesLocator = null)
        {
            // Success means the file loaded as an assembly, and it stays loaded in the process
            // afterwards. A BadImageFormatException, for example from a native DLL or a non-binary
            // file, silently gives false. Other failures, such as a missing file, are logged only
            // when a services locator is supplied.
            refDotNetAssembly = null;

            try
            {
                refDotNetAssembly = Assembly.LoadFrom(strAssemblyPath);
                return true;
            }
            catch (BadImageFormatException)
            {
                // This is not a valid Assembly (.Net exception)
                return false;
            }
            catch (Exception refException)
            {
                if (refServicesLocator != null)
                    IFWLoggerHelper.WriteErrorEntry(refServicesLocator, "IsDotNetAssembly: error when loading assembly" + refException.Message, IFWLogPriority.Medium);
                return false;
            }
        }

        public static Version GetAssemblyVersion(string strAssemblyPath)
        {
            Version refVersion = null;

            try
            {
                AssemblyName refAssemblyName = AssemblyName.GetAssemblyName(strAssemblyPath);
                refVersion = refAssemblyName.Version;
            }
            catch (Exception refException)
            {
                #region If error: we try to get version from file attributes

                IFWLoggerHelper.WriteErrorEntry(null, "Error while getting dependency version for '" + strAssemblyPath + "'.", refException, IFWLogPriority.High);

                try
                {
                    FileVersionInfo refVersionInfo = FileVersionInfo.GetVersionInfo(strAssemblyPath);
                    string strVersion = refVersionInfo.FileVersion;
                    Version.TryParse(strVersion, out refVersion);
                }
                catch (Exception refEx)
                {
                    IFWLoggerHelper.WriteErrorEntry(null, "Error while getting dependency version for '" + strAssemblyPath + "'.", refEx, IFWLogPriority.High);
                }

                #endregion
            }

            return refVersion;
        }

        /// <summary>
        /// Check if a assembly contains a specific resource.
        /// </summary>
        /// <param name="refAssembly">Assembly</param>
        /// <param name="strResourcePath">Path to the resource.</param>
        /// <returns>True if the Assembly contains the resource, false otherwise.</returns>
        public static bool IsResourceFound(Assembly refAssembly, string strResourcePath)
        {
            // The requested path is lowercased before the lookup, so "Images/Logo.png" is searched
            // as "images/logo.png", and only lowercase stored keys can match. The &&
            // short-circuits: when the assembly has no ".g" resources, a null path returns false
            // instead of throwing.
            var refResourcePaths = GetResourcePaths(refAssembly);
            return refResourcePaths != null && refResourcePaths.Contains(strResourcePath.ToLowerInvariant());
        }

        /// <summary>
        /// Get all resource paths included in an assembly.
        /// </summary>
        /// <param name="refAssembly">Assembly</param>
        /// <returns>Paths of included resources.</returns>
        public static List<Object> GetResourcePaths(Assembly refAssembly)
        {
            // Null means the assembly has no "<name>.g.resources" container at all. An empty list
            // means the container exists but holds no entries. Lookup uses the current thread
            // culture and, with tryParents set, falls back to parent cultures.
            CultureInfo refCulture = Thread.CurrentThread.CurrentCulture;
            string strResourceName = refAssembly.GetName().Name + ".g";

            string[] arrResourcesNames = refAssembly.GetManifestResourceNames();
            // string[].Contains compares with the default ordinal string equality, so the resource
            // name must match exactly, including case.
            if (!arrResourcesNames.Contains(strResourceName + ".resources"))
                return null;

            ResourceManager refResourceManager = new ResourceManager(strResourceName, refAssembly);

            try
            {
                ResourceSet refResourceSet = refResourceManager.GetResourceSet(refCulture, true, true);
                // ToList forces enumeration before the finally block releases the resource set. A
                // lazy Select would instead be enumerated after ReleaseAllResources had run.
                return refResourceSet.Cast<DictionaryEntry>().Select(resource => resource.Key).ToList();
            }
            finally
            {
                // Always release resources
                refResourceManager.ReleaseAllResources();
            }
        }
        
        #endregion

        /// <summary>
        /// A heuristic: any live foreground STA thread that is not from the thread pool counts as
        /// the main thread. A second STA thread created by the program also returns true. A
        /// Task.Run body, which runs on a pool thread, returns false.
        /// </summary>
        public static bool IsOnMainThread()
        {
            if (Thread.CurrentThread.GetApartmentState() == ApartmentState.STA
                && !Thread.CurrentThread.IsBackground
                && !Thread.CurrentThread.IsThreadPoolThread
                && Thread.CurrentThread.IsAlive)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// For a class, reflection already returns inherited public members, so the type alone is
        /// enough. For an interface, GetEvents, GetMethods and GetProperties return only that
        /// interface's own members. So every inherited interface from GetInterfaces is added and
        /// scanned separately.
        /// </summary>
        private static IEnumerable<Type> GetApplicableTypesForReflection(Type refType)
        {
            List<Type> lstTypes = new List<Type>() { refType };

            if (refType.IsInterface)
                lstTypes.AddRange(refType.GetInterfaces());

            return lstTypes;
        }

        /// <summary>
        /// Finds the enum field named after the value and returns its single attribute of type
        /// TAttribute, or the default when there is none. Enum.GetName returns null for a value
        /// with no named member, such as a combined flags value. GetField then throws. More than
        /// one matching attribute makes SingleOrDefault throw.
        /// </summary>
        public static TAttribute GetEnumAttribute<TAttribute>(Enum value) where TAttribute : Attribute
        {
            var type = value.GetType();
            var name = Enum.GetName(type, value);
            return type.GetField(name)
                .GetCustomAttributes(false)
                .OfType<TAttribute>()
                .SingleOrDefault();
        }
    }
}
