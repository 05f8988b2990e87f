/*
 * Plain value structs that carry plug-in metadata: visual style entries for collections, spaces
 * and containers, gestures, native converters and loading indicators. Reflected properties, events
 * and methods are each paired with a part type, and removal records name a member by part type.
 * Because these are structs, assignment copies them, and a default instance has null strings, zero
 * priority and false flags.
 */
using SellaNex.Presentation.Model.Common;
using SellaNex.SystemCore.Reflection;
using System.Windows;

namespace SellaNex.Composer.Wrapper
{
	/// <summary>
	/// A mutable struct: changing a property on an element read from a list changes only the copy,
	/// so the modified value has to be written back.
	/// </summary>
	public struct WrapperCollectionVisualStyleInfo
	{
		public int Priority { get; set; }
		public string Name { get; set; }
		public string ViewName { get; set; }
		public string StyleName { get; set; }
		public string Icon { get; set; }
		public string IconOver { get; set; }
		public string BigIcon { get; set; }
		public string Description { get; set; }
		public bool IsBrowsable { get; set; }
	}
	public struct WrapperSpaceVisualStyleInfo
	{
		public int Priority { get; set; }
		public string Name { get; set; }
		public string ViewName { get; set; }
		public string StyleName { get; set; }
		public string Icon { get; set; }
		public string IconOver { get; set; }
		public string BigIcon { get; set; }
		public string Description { get; set; }
		public bool IsBrowsable { get; set; }
	}
	public struct WrapperContainerStyleInfo
	{
		public int Priority { get; set; }
		public string Name { get; set; }
		public string CollectionViewName { get; set; }
		public string ContainerName { get; set; }
		public string StyleName { get; set; }
		public string Icon { get; set; }
		public string IconOver { get; set; }
		public string BigIcon { get; set; }
		public string Description { get; set; }
	}
	public struct WrapperGestureInfos
	{
		public string Name { get; set; }
		public string ModelName { get; set; }
		public string Description { get; set; }
		public bool HasSpecifications { get; set; }
		public string DisplayedName { get; set; }
		public string Category { get; set; }
		public string SpecificationDisplayedName { get; set; }
	}
	/// <summary>
	/// Pairs a converter name with its reflected method details.
	/// </summary>
	public struct WrapperNativeConverterInfos
	{
		public string Name { get; set; }
		public IFWMethodInfo MethodInfos { get; set; }
	}
	/// <summary>
	/// Preview is typed object, so any value can be stored in it and readers must cast it.
	/// </summary>
	public struct WrapperLoadingIndicatorInfo
	{
		public string Name { get; set; }
		public string DisplayName { get; set; }
		public object Preview { get; set; }
	}
	/// <summary>
	/// PartType tags the reflected property; WrapperEventInfo and WrapperMethodInfo use the same
	/// pairing for events and methods.
	/// </summary>
	public struct WrapperPropertyInfo
	{
		public PartEnumType PartType { get; set; }
		public IFWPropertyInfo PropertyInfos { get; set; }
	}
	public struct WrapperEventInfo
	{
		public PartEnumType PartType { get; set; }
		public IFWEventInfo EventInfos { get; set; }
	}
	public struct WrapperMethodInfo
	{
		public PartEnumType PartType { get; set; }
		public IFWMethodInfo MethodInfos { get; set; }
	}
	/// <summary>
	/// Removal records keep only a part type and a member name, with no reflected info.
	/// </summary>
	public struct WrappedRemovedProperty
	{
		public PartEnumType PartType { get; set; }
		public string PropertyName { get; set; }
	}
	public struct WrappedRemovedEvent
	{
		public PartEnumType PartType { get; set; }
		public string EventName { get; set; }
	}
	public struct WrappedRemovedMethod
	{
		public PartEnumType PartType { get; set; }
		public string MethodName { get; set; }
	}
}
