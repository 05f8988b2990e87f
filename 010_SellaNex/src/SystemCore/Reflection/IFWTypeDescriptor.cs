/*
 * Abstract base for the type descriptors, deriving from IFWViewModel. Subclasses supply a name, an
 * optional CLR base type and the shape queries.
 */
using System;
using SellaNex.MVVM.ViewModel;

namespace SellaNex.SystemCore.Reflection
{
   /// <summary>
   /// Abstract ancestor of all the transferable types descriptors
   /// </summary>
   public abstract class IFWTypeDescriptor : IFWViewModel
   {
      #region Name

      public abstract string Name { get; set; }

      #endregion

      #region BaseType

      public abstract Type BaseType { get; set; }

      #endregion

      public abstract bool IsInheritingType(Type parentType);

      public abstract bool CheckIsPrimitive();

      public abstract bool CheckIsCollection();

      public abstract bool CheckIsDictionary();

      public abstract IFWTypeDescriptor GetCollectionItemsType();

      public abstract bool CheckIsEnum();

      public abstract string[] GetEnumNames();

      /// <summary>
      /// Lets a System.Type be used wherever a descriptor is expected. The conversion is delegated
      /// to IFWExplicitTypeDescriptor.GetTypeDescriptor.
      /// </summary>
      public static implicit operator IFWTypeDescriptor(Type type)
      {
         return IFWExplicitTypeDescriptor.GetTypeDescriptor(type);
      }
   }
}
