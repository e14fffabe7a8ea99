/*
 * Declares two managed views of one registered COM control, so .NET code can read string, integer
 * and VARIANT values from it, change settings and send command strings. Neither interface holds
 * state or logic. Each member forwards through the runtime wrapper to the native object, and the
 * runtime marshals the data: strings cross as BSTRs, short and int as 16- and 32-bit integers,
 * bool as VARIANT_BOOL and object as VARIANT. USBHID___v2 carries properties and methods, while
 * _USBHID carries only the methods, under the same DispIds. Any state lives inside the control and
 * is seen only through these calls. A caller first needs a live wrapper for the control, then
 * casts it to one interface before calling members.
 */
namespace ctlUSBHID
{
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    
    
    /// <summary>
    /// The runtime wraps the registered COM object behind this interface, so the GUID must match
    /// the type library exactly or the cast to this interface fails at run time. The TypeLibType
    /// Hidden flag only keeps the interface out of object browsers. No
    /// InterfaceType attribute is given, so the interface is treated as dual: calls go through
    /// vtable slots in declaration order. Do not reorder, insert or remove members, because every
    /// later call would land on the wrong native slot.
    /// </summary>
    [System.Runtime.InteropServices.ComImportAttribute()]
    [System.Runtime.InteropServices.GuidAttribute("323BD8B5-BCD2-4A77-9F1C-CCE45FA9435C")]
    [System.Runtime.InteropServices.TypeLibTypeAttribute(System.Runtime.InteropServices.TypeLibTypeFlags.FHidden)]
    public interface USBHID___v2
    {
        
        /// <summary>
        /// CardData
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(1745027073)]
        string CardData
        {
            // InternalCall marks the getter as having no managed body, so the runtime routes the
            // call to the control's native slot. The returned BSTR is copied into a managed string
            // and the native buffer is released by the marshaler, so the caller never holds native
            // memory. The getter and setter share DispId 1745027073, and under IDispatch they
            // differ only by the property-get or property-put invoke flag.
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [System.Runtime.InteropServices.DispIdAttribute(1745027073)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)]
            get;
            // [In] means the string travels only into the control, so nothing the control does to
            // its copy comes back to the caller's variable. A null managed string is sent as a
            // null BSTR pointer rather than as an empty string, and how the control treats that is
            // decided inside the control.
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [System.Runtime.InteropServices.DispIdAttribute(1745027073)]
            [param: System.Runtime.InteropServices.In()]
            [param: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)]
            set;
        }
        
        /// <summary>
        /// GetTrack
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(1610809346)]
        [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)]
        string GetTrack([System.Runtime.InteropServices.In(), System.Runtime.InteropServices.Out()] ref short TrackNum);
        
        /// <summary>
        /// GetFName
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(1610809347)]
        [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)]
        string GetFName();
        
        /// <summary>
        /// GetLName
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(1610809348)]
        [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)]
        string GetLName();
        
        /// <summary>
        /// FindElement
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(1610809349)]
        [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)]
        string FindElement([System.Runtime.InteropServices.In()] short TrackNum, [System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string RefChar, [System.Runtime.InteropServices.In()] short Displacement, [System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string NumDigits, [System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.Out()] [System.Runtime.InteropServices.Optional()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Struct)] ref object DirectionBack);
        
        /// <summary>
        /// GetDefSetting
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(1610809350)]
        [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)]
        string GetDefSetting([System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.Out()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] ref string Key, [System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.Optional()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Struct)] object strDefault);
        
        /// <summary>
        /// SaveDefSetting
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(1610809351)]
        [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)]
        string SaveDefSetting([System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.Out()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] ref string Key, [System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.Out()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] ref string Setting);
        
        /// <summary>
        /// ClearBuffer
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(1610809352)]
        short ClearBuffer();
        
        /// <summary>
        /// About
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(1610809353)]
        [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)]
        string About();
        
        /// <summary>
        /// PortOpen
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(1745027072)]
        bool PortOpen
        {
            // A COM interface member with no MarshalAs marshals bool as the 16-bit VARIANT_BOOL,
            // and any nonzero value reads as true, so -1 gives true and 0 gives false. PortOpen's
            // DispId 1745027072 is one below CardData's 1745027073, yet PortOpen sits many slots
            // later here, which shows that DispId order and vtable order are unrelated.
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [System.Runtime.InteropServices.DispIdAttribute(1745027072)]
            get;
            // Setting true sends VARIANT_TRUE, which is -1 as a 16-bit value, and setting false
            // sends 0. The value goes one way only. Whether the control changes its own state is
            // decided inside it, so reading the getter back is the only way to see the result.
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [System.Runtime.InteropServices.DispIdAttribute(1745027072)]
            [param: System.Runtime.InteropServices.In()]
            set;
        }
        
        /// <summary>
        /// MPrintLen
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(1745027087)]
        int MPrintLen
        {
            // int here is a 32-bit signed value, so values run from -2,147,483,648 to
            // 2,147,483,647. That is far beyond the 16-bit short used for TrackNum, whose range is
            // -32,768 to 32,767. MPrintLen has DispId 1745027087 and MPrintData, declared just
            // after it, has 1745027086: the DispIds in this run fall by one as the declarations go
            // down, down to CardEncodeType's 1745027082.
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [System.Runtime.InteropServices.DispIdAttribute(1745027087)]
            get;
            // The implicit value parameter is [In], so the int is sent by value and the caller's
            // variable is never written back. The managed side checks no range, so zero, negative
            // numbers and large values all reach the control exactly as given.
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [System.Runtime.InteropServices.DispIdAttribute(1745027087)]
            [param: System.Runtime.InteropServices.In()]
            set;
        }
        
        /// <summary>
        /// MPrintData
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(1745027086)]
        object MPrintData
        {
            // UnmanagedType.Struct on an object return makes the result a VARIANT, which the
            // marshaler converts by its variant type. VT_EMPTY gives null, VT_BSTR a string, VT_I4
            // an int, and a one-dimensional SAFEARRAY of VT_UI1 a byte[]. The interface does not
            // fix which of these arrives, so callers must test the runtime type before casting.
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [System.Runtime.InteropServices.DispIdAttribute(1745027086)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Struct)]
            get;
            // The object is turned into a VARIANT from its managed type before the call: null
            // becomes VT_EMPTY, a string VT_BSTR, an int VT_I4 and a byte[] a SAFEARRAY of VT_UI1.
            // A short would arrive as VT_I2 instead of VT_I4, so the managed type chosen here
            // decides what the control receives.
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [System.Runtime.InteropServices.DispIdAttribute(1745027086)]
            [param: System.Runtime.InteropServices.In()]
            [param: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Struct)]
            set;
        }
        
        /// <summary>
        /// SequenceNumber
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(1745027085)]
        int SequenceNumber
        {
            // This uses the same 32-bit mapping as MPrintLen. The wrapper keeps no cached copy,
            // and each read is a fresh call into the control, so two reads in a row can differ if
            // the control changes the value in between.
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [System.Runtime.InteropServices.DispIdAttribute(1745027085)]
            get;
            // Get and set are separate native slots, so a read-modify-write such as
            // SequenceNumber++ makes two calls into the control: first the getter, then this
            // setter with the value plus one. Nothing here makes that pair atomic.
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [System.Runtime.InteropServices.DispIdAttribute(1745027085)]
            [param: System.Runtime.InteropServices.In()]
            set;
        }
        
        /// <summary>
        /// MPrintStatus
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(1745027084)]
        int MPrintStatus
        {
            // The value is returned as a plain 32-bit int, and the interface attaches no named
            // constants to it, so the meaning of each value is defined only by the control. The
            // four bytes are copied unchanged, so a negative value such as -1 arrives as -1.
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [System.Runtime.InteropServices.DispIdAttribute(1745027084)]
            get;
            // The setter returns nothing to the caller. If the control rejects the value with a
            // failure HRESULT, the runtime raises it as an exception, because no member here is
            // marked PreserveSig. Otherwise the outcome can be seen only by reading the property
            // back.
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [System.Runtime.InteropServices.DispIdAttribute(1745027084)]
            [param: System.Runtime.InteropServices.In()]
            set;
        }
        
        /// <summary>
        /// DeviceSerialNum
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(1745027083)]
        string DeviceSerialNum
        {
            // The BSTR result is copied into a managed string. A null BSTR from the control comes
            // back as null, not as an empty string, so code that compares, trims or measures the
            // value should check for null first.
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [System.Runtime.InteropServices.DispIdAttribute(1745027083)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)]
            get;
            // The string crosses as a BSTR that is built for the call and released after the call
            // returns. The control must copy it if it needs the value later, and any change the
            // control makes to that buffer never reaches the caller's string.
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [System.Runtime.InteropServices.DispIdAttribute(1745027083)]
            [param: System.Runtime.InteropServices.In()]
            [param: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)]
            set;
        }
        
        /// <summary>
        /// CardEncodeType
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(1745027082)]
        string CardEncodeType
        {
            // DispId 1745027082 appears on the property and on both accessors. Keep all three
            // copies equal, because late-bound clients find the property by this one number, and
            // early-bound and late-bound callers should reach the same member.
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [System.Runtime.InteropServices.DispIdAttribute(1745027082)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)]
            get;
            // An empty string and null are different on the way in: "" becomes a zero-length BSTR,
            // while null becomes a null BSTR pointer. Code that means "no value" should pick one
            // and use it consistently.
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [System.Runtime.InteropServices.DispIdAttribute(1745027082)]
            [param: System.Runtime.InteropServices.In()]
            [param: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)]
            set;
        }
        
        /// <summary>
        /// MagnePrintDataHexString
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(1610809365)]
        [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)]
        string MagnePrintDataHexString();
        
        /// <summary>
        /// CardDataMasked
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(1745027104)]
        string CardDataMasked
        {
            // This property is declared after MagnePrintDataHexString and before SessionID, and
            // its slots follow from that position alone. Its DispId 1745027104 is higher than
            // every earlier property DispId in this interface, jumping up from CardEncodeType's
            // 1745027082.
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [System.Runtime.InteropServices.DispIdAttribute(1745027104)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)]
            get;
            // Like the other string setters, the value is passed one way as a BSTR, so the managed
            // string is never changed by the call.
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [System.Runtime.InteropServices.DispIdAttribute(1745027104)]
            [param: System.Runtime.InteropServices.In()]
            [param: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)]
            set;
        }
        
        /// <summary>
        /// SessionID
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(1745027103)]
        object SessionID
        {
            // The value is returned as a VARIANT converted to object, unlike SessionIDHexString,
            // which returns a BSTR. If the VARIANT holds a byte SAFEARRAY the caller gets a
            // byte[], and VT_EMPTY gives null, so test for both before use.
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [System.Runtime.InteropServices.DispIdAttribute(1745027103)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Struct)]
            get;
            // The object is packed into a VARIANT by its managed type. A zero-length byte[]
            // becomes an empty SAFEARRAY, not VT_EMPTY, so passing null and passing an empty array
            // send two different things.
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [System.Runtime.InteropServices.DispIdAttribute(1745027103)]
            [param: System.Runtime.InteropServices.In()]
            [param: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Struct)]
            set;
        }
        
        /// <summary>
        /// Track1Length
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(1745027102)]
        int Track1Length
        {
            // The three track lengths and the three masked lengths take six DispIds in a row, from
            // 1745027102 down to 1745027097, in declaration order. Adding a property between them
            // would shift the native slots of every member that follows.
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [System.Runtime.InteropServices.DispIdAttribute(1745027102)]
            get;
            // The int is written by value with no managed-side check, so zero and negative values
            // reach the control unchanged. The call gives no result back to the caller.
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [System.Runtime.InteropServices.DispIdAttribute(1745027102)]
            [param: System.Runtime.InteropServices.In()]
            set;
        }
        
        /// <summary>
        /// Track2Length
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(1745027101)]
        int Track2Length
        {
            // Each read is a separate call into the control, so reading Track2Length and then a
            // string member gives no snapshot. The control's data can change between the two
            // calls.
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [System.Runtime.InteropServices.DispIdAttribute(1745027101)]
            get;
            // This setter is a native slot of its own. If it were deleted, calling Track3Length's
            // getter would run the native function that belongs to this setter, because every
            // later member would move up by one slot.
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [System.Runtime.InteropServices.DispIdAttribute(1745027101)]
            [param: System.Runtime.InteropServices.In()]
            set;
        }
        
        /// <summary>
        /// Track3Length
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(1745027100)]
        int Track3Length
        {
            // DispId 1745027100 sits between Track2Length's 1745027101 and Track1LengthMasked's
            // 1745027099. Late-bound clients rely on these exact numbers, so none of them may be
            // renumbered.
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [System.Runtime.InteropServices.DispIdAttribute(1745027100)]
            get;
            // The value is passed one way as a 32-bit int. When the control returns a failure
            // HRESULT, the runtime throws a COMException or a mapped exception type in place of a
            // return value.
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [System.Runtime.InteropServices.DispIdAttribute(1745027100)]
            [param: System.Runtime.InteropServices.In()]
            set;
        }
        
        /// <summary>
        /// Track1LengthMasked
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(1745027099)]
        int Track1LengthMasked
        {
            // The masked length has its own DispId, 1745027099, and its own slot, so it is read
            // independently of Track1Length. Nothing here ties the two values together or requires
            // them to be equal.
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [System.Runtime.InteropServices.DispIdAttribute(1745027099)]
            get;
            // The int is passed by value with [In], so the caller's variable is never written
            // back, whatever the control does with the number.
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [System.Runtime.InteropServices.DispIdAttribute(1745027099)]
            [param: System.Runtime.InteropServices.In()]
            set;
        }
        
        /// <summary>
        /// Track2LengthMasked
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(1745027098)]
        int Track2LengthMasked
        {
            // The value is returned as a 32-bit int copied without conversion. Unlike the
            // object-typed properties it has no null case, so a control with nothing to report can
            // still only return a number, such as 0.
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [System.Runtime.InteropServices.DispIdAttribute(1745027098)]
            get;
            // The setter is declared directly after its getter, and that order fixes which of the
            // two adjacent native slots each accessor uses. Keep get above set.
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [System.Runtime.InteropServices.DispIdAttribute(1745027098)]
            [param: System.Runtime.InteropServices.In()]
            set;
        }
        
        /// <summary>
        /// Track3LengthMasked
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(1745027097)]
        int Track3LengthMasked
        {
            // This is the last of the six length properties, at DispId 1745027097. DUKPTKSN
            // follows with 1745027096, continuing the descent by one.
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [System.Runtime.InteropServices.DispIdAttribute(1745027097)]
            get;
            // The 32-bit value is written by value. As with the other length setters, any int
            // passes through unchecked on the managed side.
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [System.Runtime.InteropServices.DispIdAttribute(1745027097)]
            [param: System.Runtime.InteropServices.In()]
            set;
        }
        
        /// <summary>
        /// DUKPTKSN
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(1745027096)]
        string DUKPTKSN
        {
            // The value is returned as a BSTR copied into a managed string. The interface fixes no
            // length or format for it, so callers should treat the content as whatever text the
            // control supplies, including null.
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [System.Runtime.InteropServices.DispIdAttribute(1745027096)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)]
            get;
            // A BSTR carries a length prefix, so a managed string with an embedded '\0' is sent
            // whole. Only a reader that treats the buffer as NUL-terminated text would see it cut
            // at the first '\0'.
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [System.Runtime.InteropServices.DispIdAttribute(1745027096)]
            [param: System.Runtime.InteropServices.In()]
            [param: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)]
            set;
        }
        
        /// <summary>
        /// SwipeCommandOutput
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(1745027095)]
        string SwipeCommandOutput
        {
            // This string property is separate from the OutPutData VARIANT that USBSwipe_Command
            // and USBSwipe_CommandWithLength fill through their ref argument. The interface does
            // not link the two, so each must be read on its own.
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [System.Runtime.InteropServices.DispIdAttribute(1745027095)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)]
            get;
            // The setter sends the string one way as a BSTR. Setting it does not call either
            // command method, because each member here is a single independent call.
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [System.Runtime.InteropServices.DispIdAttribute(1745027095)]
            [param: System.Runtime.InteropServices.In()]
            [param: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)]
            set;
        }
        
        /// <summary>
        /// GetTrackMasked
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(1610809377)]
        [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)]
        string GetTrackMasked([System.Runtime.InteropServices.In(), System.Runtime.InteropServices.Out()] ref short TrackNum);
        
        /// <summary>
        /// FindElementMasked
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(1610809378)]
        [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)]
        string FindElementMasked([System.Runtime.InteropServices.In()] short TrackNum, [System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string RefChar, [System.Runtime.InteropServices.In()] short Displacement, [System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string NumDigits, [System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.Out()] [System.Runtime.InteropServices.Optional()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Struct)] ref object DirectionBack);
        
        /// <summary>
        /// SessionIDHexString
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(1610809384)]
        [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)]
        string SessionIDHexString();
        
        /// <summary>
        /// GetFNameMasked
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(1610809385)]
        [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)]
        string GetFNameMasked();
        
        /// <summary>
        /// GetLNameMasked
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(1610809386)]
        [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)]
        string GetLNameMasked();
        
        /// <summary>
        /// ReaderID
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(1745027094)]
        string ReaderID
        {
            // This property is declared after the GetLNameMasked method, so its two accessors take
            // the slots that follow that method. Its DispId 1745027094 continues the property
            // countdown from SwipeCommandOutput's 1745027095.
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [System.Runtime.InteropServices.DispIdAttribute(1745027094)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)]
            get;
            // Null and "" reach the control differently, as a null BSTR and a zero-length BSTR.
            // The caller's string is not touched by the call.
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [System.Runtime.InteropServices.DispIdAttribute(1745027094)]
            [param: System.Runtime.InteropServices.In()]
            [param: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)]
            set;
        }
        
        /// <summary>
        /// USBSwipe_Command
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(1610809389)]
        int USBSwipe_Command([System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string CommandString, [System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.Out()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Struct)] ref object OutPutData);
        
        /// <summary>
        /// USBSwipe_CommandWithLength
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(1610809390)]
        int USBSwipe_CommandWithLength([System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string CommandString, [System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.Out()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Struct)] ref object OutPutData);
        
        /// <summary>
        /// Track2Hash
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(1745027119)]
        object Track2Hash
        {
            // The value is returned as a VARIANT, while TK2HashHexString returns a BSTR. The
            // object form can hold a byte[] or another type and must be checked before casting,
            // and VT_EMPTY arrives as null. DispId 1745027119 jumps up from ReaderID's 1745027094.
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [System.Runtime.InteropServices.DispIdAttribute(1745027119)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Struct)]
            get;
            // The value is packed into a VARIANT from its managed type. This setter holds the last
            // property slot of the interface, and only TK2HashHexString comes after it, so
            // appending there is the only change that leaves every existing slot in place.
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [System.Runtime.InteropServices.DispIdAttribute(1745027119)]
            [param: System.Runtime.InteropServices.In()]
            [param: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Struct)]
            set;
        }
        
        /// <summary>
        /// TK2HashHexString
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(1610809397)]
        [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)]
        string TK2HashHexString();
    }
    
    /// <summary>
    /// This is a second view of the same control, under a different GUID. Its TypeLibType
    /// combines the Dispatchable, NonExtensible, Dual and Hidden flags. It declares only
    /// methods, no properties, so its vtable order is not the same as USBHID___v2 even where the
    /// DispIds match. Never assume a slot in one interface equals a slot in the other. The DispIds
    /// repeated here must stay identical to those above for late-bound calls to reach the same
    /// members. GetTrack and GetTrackMasked take TrackNum by reference in both interfaces, so the
    /// control may change the caller's variable. FindElement's DirectionBack is an optional
    /// VARIANT, yet because it is passed by reference, C# callers still need a local variable to
    /// pass. GetDefSetting's strDefault is optional and by value, so C# can omit it and the runtime
    /// sends a missing-argument VARIANT.
    /// </summary>
    [System.Runtime.InteropServices.ComImportAttribute()]
    [System.Runtime.InteropServices.GuidAttribute("6A3590D4-F8BD-44FC-AB33-9633D241DA85")]
    [System.Runtime.InteropServices.TypeLibTypeAttribute(System.Runtime.InteropServices.TypeLibTypeFlags.FHidden | System.Runtime.InteropServices.TypeLibTypeFlags.FDual | System.Runtime.InteropServices.TypeLibTypeFlags.FNonExtensible | System.Runtime.InteropServices.TypeLibTypeFlags.FDispatchable)]
    public interface _USBHID
    {
        
        /// <summary>
        /// GetTrack
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(1610809346)]
        [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)]
        string GetTrack([System.Runtime.InteropServices.In(), System.Runtime.InteropServices.Out()] ref short TrackNum);
        
        /// <summary>
        /// GetFName
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(1610809347)]
        [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)]
        string GetFName();
        
        /// <summary>
        /// GetLName
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(1610809348)]
        [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)]
        string GetLName();
        
        /// <summary>
        /// FindElement
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(1610809349)]
        [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)]
        string FindElement([System.Runtime.InteropServices.In()] short TrackNum, [System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string RefChar, [System.Runtime.InteropServices.In()] short Displacement, [System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string NumDigits, [System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.Out()] [System.Runtime.InteropServices.Optional()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Struct)] ref object DirectionBack);
        
        /// <summary>
        /// GetDefSetting
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(1610809350)]
        [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)]
        string GetDefSetting([System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.Out()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] ref string Key, [System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.Optional()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Struct)] object strDefault);
        
        /// <summary>
        /// SaveDefSetting
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(1610809351)]
        [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)]
        string SaveDefSetting([System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.Out()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] ref string Key, [System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.Out()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] ref string Setting);
        
        /// <summary>
        /// ClearBuffer
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(1610809352)]
        short ClearBuffer();
        
        /// <summary>
        /// About
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(1610809353)]
        [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)]
        string About();
        
        /// <summary>
        /// MagnePrintDataHexString
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(1610809365)]
        [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)]
        string MagnePrintDataHexString();
        
        /// <summary>
        /// GetTrackMasked
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(1610809377)]
        [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)]
        string GetTrackMasked([System.Runtime.InteropServices.In(), System.Runtime.InteropServices.Out()] ref short TrackNum);
        
        /// <summary>
        /// FindElementMasked
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(1610809378)]
        [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)]
        string FindElementMasked([System.Runtime.InteropServices.In()] short TrackNum, [System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string RefChar, [System.Runtime.InteropServices.In()] short Displacement, [System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string NumDigits, [System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.Out()] [System.Runtime.InteropServices.Optional()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Struct)] ref object DirectionBack);
        
        /// <summary>
        /// SessionIDHexString
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(1610809384)]
        [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)]
        string SessionIDHexString();
        
        /// <summary>
        /// GetFNameMasked
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(1610809385)]
        [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)]
        string GetFNameMasked();
        
        /// <summary>
        /// GetLNameMasked
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(1610809386)]
        [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)]
        string GetLNameMasked();
        
        /// <summary>
        /// USBSwipe_Command
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(1610809389)]
        int USBSwipe_Command([System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string CommandString, [System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.Out()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Struct)] ref object OutPutData);
        
        /// <summary>
        /// USBSwipe_CommandWithLength
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(1610809390)]
        int USBSwipe_CommandWithLength([System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string CommandString, [System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.Out()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Struct)] ref object OutPutData);
        
        /// <summary>
        /// TK2HashHexString
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispIdAttribute(1610809397)]
        [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)]
        string TK2HashHexString();
    }
}
