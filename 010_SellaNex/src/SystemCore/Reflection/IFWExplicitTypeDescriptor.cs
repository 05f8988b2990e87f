using SellaNex.Common;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace SellaNex.SystemCore.Reflection
{
    /// <summary>
    /// Describes a data type
    /// </summary>
    public class IFWExplicitTypeDescriptor : IFWTypeDescriptor
    {
        #region Properties
        /// <summary>
        /// The described type; only the private constructor assigns it, so an instance never
        /// changes the type it wraps.
        /// </summary>
        public Type Type { get; protected set; }
        #endregion

        #region Constructors

        /// <summary>
        /// Private so that instances come only from GetTypeDescriptor, which caches them for
        /// non-enum types.
        /// </summary>
        private IFWExplicitTypeDescriptor(Type typType)
        {
            Type = typType;
        }
        #endregion

        #region Overrides

        public override string Name
        {
            get { return Type.Name; }
            // The name always comes from the wrapped type, so assigning it is rejected.
            set { throw new InvalidOperationException("Can't set Name of an IFWExpliciteTypeDescriptor"); }
        }

        public override Type BaseType
        {
            get { return Type.BaseType; }
            // The base type always comes from the wrapped type, so assigning it is rejected.
            set { throw new InvalidOperationException("Can't set BaseType of an IFWExpliciteTypeDescriptor"); }
        }

        public override bool IsInheritingType(Type parentType)
        {
            return IFWTypeHelper.IsInheritingType(Type, parentType);
        }

        public override bool CheckIsPrimitive()
        {
            // Types implementing IIFWEncryptedData count as primitive, so they are handled as
            // single values rather than walked as objects.
            return IFWTypeHelper.CheckIsPrimitive(Type) || IsInheritingType(typeof(IIFWEncryptedData));
        }

        /// <summary>
        /// Determines whether the described type inherits the ICollection interface
        /// </summary>
        /// <returns>true if type is a collection</returns>
        public override bool CheckIsCollection()
        {
            return IFWTypeHelper.CheckIsCollection(Type);
        } 

        /// <summary>
        /// Determines whether the described type inherits the IDictionary interface
        /// </summary>
        /// <returns>true if type is a dictionary</returns>
        public override bool CheckIsDictionary()
        {
            return IFWTypeHelper.CheckIsDictionary(Type);
        }

        public override IFWTypeDescriptor GetCollectionItemsType()
        {
            // Item type is taken from the element type of an array, else from the single generic
            // argument. List<int> gives int and int[] gives int. A type with two or more generic
            // arguments uses its IEnumerable<T> item type, so a dictionary gives KeyValuePair.
            if (IFWTypeHelper.CheckIsCollection(Type))
            {
                Type[] arrGenericArgs = Type.GetGenericArguments();
                Type refItemsType = Type.IsArray ? Type.GetElementType()
                    : arrGenericArgs.Length <= 1 ? arrGenericArgs.SingleOrDefault()
                    : Type.GetInterfaces()
                        .Where(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IEnumerable<>))
                        .Select(i => i.GetGenericArguments()[0])
                        .FirstOrDefault();
                if (refItemsType != null)
                {
                    return GetTypeDescriptor(refItemsType);
                }
            }

            return null;
        }

        /// <summary>
        /// Determines whether the described type is Enum or not
        /// </summary>
        /// <returns>true if type is an Enum</returns>
        public override bool CheckIsEnum()
        {
            return Type.IsEnum;
        }

        /// <summary>
        /// Retrieves enum items' names
        /// </summary>
        /// <returns>List of enum items' names</returns>
        public override string[] GetEnumNames()
        {
            // Returns null rather than an empty array for non-enum types, so callers must check
            // for null.
            return (CheckIsEnum()) ? Enum.GetNames(Type) : null;
        }
        #endregion

        #region Object Overrides
        /// <summary>
        /// Matches another descriptor or a bare Type that wraps the same type, so
        /// descriptor.Equals(typeof(X)) can be true.
        /// </summary>
        public override bool Equals(object obj)
        {
            IFWExplicitTypeDescriptor refOther = obj as IFWExplicitTypeDescriptor;
            if (refOther != null)
                return Equals(refOther);

            else
            {
                Type typOther = obj as Type;
                return typOther != null && Type == typOther;
            }
        }

        public bool Equals(IFWExplicitTypeDescriptor other)
        {
            if (ReferenceEquals(null, other)) return false;
            if (ReferenceEquals(this, other)) return true;
            return other.Type == Type;
        }

        /// <summary>
        /// Hashes like the wrapped Type, which keeps the hash consistent with Equals.
        /// </summary>
        public override int GetHashCode()
        {
            return (Type != null) ? Type.GetHashCode() : 0;
        }

        /// <summary>
        /// object.Equals handles nulls first, so two null operands compare equal and a single null
        /// compares unequal.
        /// </summary>
        public static bool operator ==(IFWExplicitTypeDescriptor left, IFWExplicitTypeDescriptor right)
        {
            return Equals(left, right);
        }

        public static bool operator !=(IFWExplicitTypeDescriptor left, IFWExplicitTypeDescriptor right)
        {
            return !Equals(left, right);
        }
        #endregion

        #region Static Methods

        /// <summary>
        /// Retrieves type descriptor associated with a given type
        /// </summary>
        /// <param name="type">Type from which to retrieve the descriptor</param>
        /// <returns>Descriptor</returns>
        public static IFWExplicitTypeDescriptor GetTypeDescriptor(Type type)
        {
            // Enum types are not cached; every call returns a new instance, which still compares
            // equal to the others by type.
            if (type.IsEnum)
                return new IFWExplicitTypeDescriptor(type);

            else
            {
                IFWExplicitTypeDescriptor descriptor;

                // Two threads can both miss here. TryAdd keeps the first instance and the other
                // thread returns its own, so compare descriptors with Equals or == and never by
                // reference.
                if (!_instances.TryGetValue(type, out descriptor))
                {
                    descriptor = new IFWExplicitTypeDescriptor(type);
                    _instances.TryAdd(type, descriptor);
                }

                return descriptor;
            }
        }

        #endregion

        #region Attributes
        /// <summary>
        /// Process-wide cache shared by all threads. Entries are never removed.
        /// </summary>
        private static ConcurrentDictionary<Type, IFWExplicitTypeDescriptor> _instances =
            new ConcurrentDictionary<Type, IFWExplicitTypeDescriptor>();
        #endregion
    }
}
