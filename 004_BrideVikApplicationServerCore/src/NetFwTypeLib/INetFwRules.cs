/*
 * Declares the COM interop types used to read and change Windows Firewall rules. They cover a
 * policy that exposes its rule collection, the collection with add, remove-by-name and
 * enumeration, a single rule with its settings, and enums for rule action and direction. Calls go
 * through vtable positions, so each declared member must sit at the slot the COM interface
 * defines. The _VtblGap methods fill the slots between declared members.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace NetFwTypeLib {

    [CompilerGenerated]
    [TypeIdentifier("58fbcf7c-e7a9-467c-80b3-fc65e8fcca08", "NetFwTypeLib.NET_FW_ACTION_")]
    public enum NET_FW_ACTION_ : int {

        /// <summary>
        /// Values cross interop as int and must match the COM values: block is 0, allow is 1, and
        /// MAX sits one above both.
        /// </summary>
        NET_FW_ACTION_BLOCK = 0x00000000,

        NET_FW_ACTION_ALLOW = 0x00000001,

        NET_FW_ACTION_MAX = 0x00000002,
    }

    [CompilerGenerated]
    [Guid("AF230D27-BABA-4E42-ACED-F524F22CFCE2")]
    [ComImport()]
    [TypeIdentifier]
    public interface INetFwRule
    {

        [DispId(1)]
        string Name
        {
            // Strings are marshaled as BSTR in both directions, and the setter's In attribute
            // passes the value only into COM.
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1)]
            [param: In()]
            [param: MarshalAs(UnmanagedType.BStr)]
            set;
        }

        [DispId(2)]
        string Description
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(2)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(2)]
            [param: In()]
            [param: MarshalAs(UnmanagedType.BStr)]
            set;
        }

        /// <summary>
        /// Fills four vtable slots so that Protocol's accessors stay at their COM positions.
        /// Changing a gap's count shifts every later member onto the wrong native slot.
        /// </summary>
        void _VtblGap1_4();

        [DispId(5)]
        int Protocol
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(5)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(5)]
            [param: In()]
            set;
        }

        [DispId(6)]
        string LocalPorts
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(6)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(6)]
            [param: In()]
            [param: MarshalAs(UnmanagedType.BStr)]
            set;
        }

        /// <summary>
        /// Eight slots, twice the four DispIds (7 to 10) skipped between LocalPorts and Direction.
        /// </summary>
        void _VtblGap2_8();

        [DispId(11)]
        NET_FW_RULE_DIRECTION_ Direction
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(11)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(11)]
            [param: In()]
            set;
        }

        /// <summary>
        /// Two slots, for the one DispId (12) skipped before InterfaceTypes.
        /// </summary>
        void _VtblGap3_2();

        [DispId(13)]
        string InterfaceTypes
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(13)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(13)]
            [param: In()]
            [param: MarshalAs(UnmanagedType.BStr)]
            set;
        }

        /// <summary>
        /// A bool in a COM interface marshals by default as VARIANT_BOOL.
        /// </summary>
        [DispId(14)]
        bool Enabled
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(14)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(14)]
            [param: In()]
            set;
        }

        [DispId(15)]
        string Grouping
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(15)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(15)]
            [param: In()]
            [param: MarshalAs(UnmanagedType.BStr)]
            set;
        }

        /// <summary>
        /// Four slots, covering DispIds 16 and 17 skipped before Action.
        /// </summary>
        void _VtblGap4_4();

        [DispId(18)]
        NET_FW_ACTION_ Action
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(18)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(18)]
            [param: In()]
            set;
        }
    }

    [CompilerGenerated]
    [TypeIdentifier("58fbcf7c-e7a9-467c-80b3-fc65e8fcca08", "NetFwTypeLib.NET_FW_RULE_DIRECTION_")]
    public enum NET_FW_RULE_DIRECTION_ : int {

        /// <summary>
        /// No member has the value 0, so default(NET_FW_RULE_DIRECTION_) is not a named direction.
        /// IN is 1, OUT is 2, and MAX sits one above them.
        /// </summary>
        NET_FW_RULE_DIR_IN = 0x00000001,

        NET_FW_RULE_DIR_OUT = 0x00000002,

        NET_FW_RULE_DIR_MAX = 0x00000003,
    }

    /// <summary>
    /// Inheriting IEnumerable lets callers use foreach over the collection, through the
    /// GetEnumerator declared below.
    /// </summary>
    [CompilerGenerated]
    [Guid("9C4C6277-5027-441E-AFAE-CA1F542DA009")]
    [ComImport()]
    [TypeIdentifier]
    public interface INetFwRules
        : System.Collections.IEnumerable {

        void _VtblGap1_1();

        /// <summary>
        /// The rule is passed in as a COM interface pointer.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(2)]
        void Add([In()] [MarshalAs(UnmanagedType.Interface)] INetFwRule rule);

        /// <summary>
        /// Rules are removed by their Name string.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(3)]
        void Remove([In()] [MarshalAs(UnmanagedType.BStr)] string Name);

        void _VtblGap2_1();

        /// <summary>
        /// DispId -4 is the standard COM enumerator id. The custom marshaler wraps the returned COM
        /// enumerator as a .NET IEnumerator.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(-4)]
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType="System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
        System.Collections.IEnumerator GetEnumerator();
    }

    [CompilerGenerated]
    [Guid("98325047-C671-4174-8D81-DEFCD3F03186")]
    [ComImport()]
    [TypeIdentifier]
    public interface INetFwPolicy2
    {

        /// <summary>
        /// Eleven slots precede Rules, the only member declared on this interface.
        /// </summary>
        void _VtblGap1_11();

        [DispId(7)]
        INetFwRules Rules
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(7)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }

    }
}
