/*
 * Describes an object type assembled at run time as three lists of property, event and method
 * descriptors. The constructor creates the lists empty and callers fill them. AddProperty is the
 * helper for properties, and the name lookups return the first match, ignoring case. The shape
 * queries report a plain object that is not primitive, not a collection and not an enum, with no
 * CLR base type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SellaNex.MVVM.ViewModel;

namespace SellaNex.SystemCore.Reflection
{
   /// <summary>
   /// This class describes an Dynamic Object Type 
   /// </summary>
   public class IFWDynamicObjectTypeDescriptor : IFWTypeDescriptor
   {
      /// <summary>
      /// Only the list reference is protected. Any caller can still add or remove items through the
      /// returned list.
      /// </summary>
      public List<IFWPropertyInfo> Properties { get; protected set; }

      public List<IFWEventInfo> Events { get; protected set; }

      public List<IFWMethodInfo> Methods { get; protected set; }

      public IFWDynamicObjectTypeDescriptor()
          : base()
      {
         Properties = new List<IFWPropertyInfo>();
         Events = new List<IFWEventInfo>();
         Methods = new List<IFWMethodInfo>();
      }

      #region Name

      public override string Name { get; set; }

      #endregion


      #region BaseType

      public override Type BaseType
      {
         get { return null; }
         // The assigned value is discarded, so BaseType keeps reading null.
         set { }
      }

      #endregion


      #region Helpers

      public override bool IsInheritingType(Type parentType)
      {
         return false;
      }

      public override bool CheckIsPrimitive()
      {
         return false;
      }

      public override bool CheckIsCollection()
      {
         return false;
      }

      public override bool CheckIsDictionary()
      {
         return false;
      }

      public override IFWTypeDescriptor GetCollectionItemsType()
      {
         return null;
      }

      public override bool CheckIsEnum()
      {
         return false;
      }

      public override string[] GetEnumNames()
      {
         return null;
      }

      #endregion

      #region Properties

      public void AddProperty(IFWPropertyInfo propertyInfo)
      {
         // There is no duplicate check. Adding a second "Width" keeps both entries, and
         // GetPropertyInfo then returns the one added first.
         this.Properties.Add(propertyInfo);
      }

      public IFWPropertyInfo GetPropertyInfo(string name)
      {
         // Both sides are lowered with ToLowerInvariant, so "WIDTH" finds a stored "Width". A null
         // name throws once any property is compared, and an empty list returns null.
         return Properties.FirstOrDefault(info => info.Name.ToLowerInvariant() == name.ToLowerInvariant());
      }

      public IFWMethodInfo GetMethodInfo(string name)
      {
         // The constructor fills Methods, but a subclass can replace it through the protected
         // setter. This check returns null in that case.
         if (Methods == null)
         {
            return null;
         }
         // Matches case-insensitively like GetPropertyInfo, returning the first matching method or
         // null.
         return Methods.FirstOrDefault(info => info.Name.ToLowerInvariant() == name.ToLowerInvariant());
      }

      #endregion
   }
}
