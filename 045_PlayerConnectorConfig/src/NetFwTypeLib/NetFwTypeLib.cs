/*
 * Declares a small COM interop view of the Windows Firewall API. INetFwPolicy2 turns the firewall
 * on or off for each profile and gives access to the rule collection. INetFwRules adds, removes
 * and enumerates rules, and INetFwRule2 carries the properties a rule is given. TypeIdentifier
 * lets these local types stand for the library types with the same GUIDs. Members are bound by
 * DispId, so those numbers must match the library.
 */
namespace NetFwTypeLib
{
    using System;
    using System.Collections;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    [ComImport, Guid("98325047-C671-4174-8D81-DEFCD3F03186"), TypeIdentifier]
    public interface INetFwPolicy2
    {
        /// <summary>
        /// Indexed by profile, so a read or write such as policy[NET_FW_PROFILE2_PUBLIC] = true
        /// gets or sets the firewall state for that profile alone.
        /// </summary>
        [IndexerName("FirewallEnabled")]
        bool this[[In] NET_FW_PROFILE_TYPE2_ profileType] { [DispId(2)] get; [DispId(2)] [param: In] set; }
        INetFwRules Rules { [DispId(7)] [return: MarshalAs(UnmanagedType.Interface)] get; }
    }

    /// <summary>
    /// The firewall rule interface. Only its extension INetFwRule2 is called, so this local copy
    /// holds no members: it is the base of INetFwRule2 and the parameter type of INetFwRules.Add.
    /// </summary>
    [ComImport, Guid("AF230D27-BABA-4E42-ACED-F524F22CFCE2"), TypeIdentifier]
    public interface INetFwRule
    {
    }

    [ComImport, Guid("9C27C8DA-189B-4DDE-89F7-8B39A316782C"), TypeIdentifier]
    public interface INetFwRule2 : INetFwRule
    {
        new string Name { [DispId(1)] [return: MarshalAs(UnmanagedType.BStr)] get; [DispId(1)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }
        new string Description { [DispId(2)] [return: MarshalAs(UnmanagedType.BStr)] get; [DispId(2)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }
        /// <summary>
        /// Takes an IP protocol number, for example 6 for TCP or 17 for UDP.
        /// </summary>
        new int Protocol { [DispId(5)] get; [DispId(5)] [param: In] set; }
        new string LocalPorts { [DispId(6)] [return: MarshalAs(UnmanagedType.BStr)] get; [DispId(6)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }
        new string InterfaceTypes { [DispId(13)] [return: MarshalAs(UnmanagedType.BStr)] get; [DispId(13)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }
        new bool Enabled { [DispId(14)] get; [DispId(14)] [param: In] set; }
        new NET_FW_ACTION_ Action { [DispId(0x12)] get; [DispId(0x12)] [param: In] set; }
    }

    [ComImport, Guid("9C4C6277-5027-441E-AFAE-CA1F542DA009"), TypeIdentifier]
    public interface INetFwRules : IEnumerable
    {
        [DispId(2)]
        void Add([In, MarshalAs(UnmanagedType.Interface)] INetFwRule rule);
        [DispId(3)]
        void Remove([In, MarshalAs(UnmanagedType.BStr)] string Name);
        /// <summary>
        /// DispId -4 is the standard COM id for a collection enumerator, and the marshaler wraps it
        /// so foreach can walk the rules.
        /// </summary>
        [DispId(-4)] [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
        new IEnumerator GetEnumerator();
    }

    [TypeIdentifier("58fbcf7c-e7a9-467c-80b3-fc65e8fcca08", "NetFwTypeLib.NET_FW_ACTION_")]
    public enum NET_FW_ACTION_
    {
        /// <summary>
        /// MAX only marks the end of the range and is not an action to assign.
        /// </summary>
        NET_FW_ACTION_ALLOW = 1,
        NET_FW_ACTION_BLOCK = 0,
        NET_FW_ACTION_MAX = 2
    }

    [TypeIdentifier("58fbcf7c-e7a9-467c-80b3-fc65e8fcca08", "NetFwTypeLib.NET_FW_PROFILE_TYPE2_")]
    public enum NET_FW_PROFILE_TYPE2_
    {
        /// <summary>
        /// Domain, private and public are single bits that can be ORed together.
        /// </summary>
        NET_FW_PROFILE2_ALL = 0x7fffffff,
        NET_FW_PROFILE2_DOMAIN = 1,
        NET_FW_PROFILE2_PRIVATE = 2,
        NET_FW_PROFILE2_PUBLIC = 4
    }
}
