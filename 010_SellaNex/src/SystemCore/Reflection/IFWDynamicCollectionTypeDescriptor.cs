/*
 * Describes a collection type defined by another descriptor instead of a CLR Type. Every shape
 * query answers "collection" and nothing else, and GetCollectionItemsType returns the item
 * descriptor given at construction. Name is a plain settable value.
 */
using System;
using SellaNex.MVVM.ViewModel;

namespace SellaNex.SystemCore.Reflection
{
   /// <summary>
   /// Describes a collection type whose items are described by another type descriptor
   /// </summary>
   public class IFWDynamicCollectionTypeDescriptor : IFWTypeDescriptor
   {
      protected IFWTypeDescriptor m_refItemType;

      public IFWDynamicCollectionTypeDescriptor(IFWTypeDescriptor itemType)
      {
         // A null item type is rejected here, so a new instance always has an item descriptor for
         // GetCollectionItemsType to return.
         if (itemType == null)
         {
            throw new ArgumentNullException("itemType",
               "Item type for a collection type descriptor should not be null !");
         }

         m_refItemType = itemType;
      }

      #region Name

      public override string Name { get; set; }

      #endregion


      #region BaseType

      public override Type BaseType
      {
         get { return null; }
         // The assigned value is discarded, so BaseType still reads null afterwards.
         set { }
      }

      #endregion


      public override bool IsInheritingType(Type parentType)
      {
         // With no CLR type behind this descriptor there is nothing to inherit from, so every
         // parent type gets false.
         return false;
      }

      public override bool CheckIsPrimitive()
      {
         return false;
      }

      public override bool CheckIsCollection()
      {
         return true;
      }

      public override bool CheckIsDictionary()
      {
         return false;
      }

      public override IFWTypeDescriptor GetCollectionItemsType()
      {
         // Returns the descriptor object passed to the constructor, so changes made to it are seen
         // through this collection descriptor too.
         return m_refItemType;
      }

      public override bool CheckIsEnum()
      {
         return false;
      }

      public override string[] GetEnumNames()
      {
         return null;
      }
   }
}
