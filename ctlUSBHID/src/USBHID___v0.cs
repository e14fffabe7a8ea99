/*
 * Declares the COM interface through which managed code drives a USB HID card-reader control: its
 * properties hold the values from the last read and the device state, and its methods pull out
 * tracks, names and fields, give hex strings, keep settings and send device commands. It is marked
 * ComImport and has no InterfaceType attribute, so the runtime treats it as dual. Each call goes
 * through the COM object's vtable in the order the members are declared here, so members must not
 * be reordered, inserted or removed. Strings cross the boundary as BSTR and object values as
 * VARIANT. This type holds no state of its own; all state lives in the COM object.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System;

namespace ctlUSBHID
{
	/// <summary>
	/// When a COM object is cast to this interface, the runtime queries it for this Guid, so a
	/// changed Guid makes the cast throw InvalidCastException. FHidden only hides the interface
	/// from type-library browsers and does not change how calls work.
	/// </summary>
	[Guid("7AE96EA2-82EA-4648-A923-B75683C3CB85")]
	[TypeLibType(TypeLibTypeFlags.FHidden)]
	[ComImport]
	public interface USBHID___v0
	{
		/// <summary>
		/// The getter and setter share one DispId, as COM property accessors do, and they take two
		/// vtable slots in the order written, getter first.
		/// </summary>
		[DispId(1745027073)]
		string CardData
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027073)]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027073)]
			[param: In]
			[param: MarshalAs(UnmanagedType.BStr)]
			set;
		}

		/// <summary>
		/// TrackNum is passed in and out by reference, so the COM object may change the caller's
		/// variable, and a C# caller must pass a short variable rather than a literal.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(1610809346)]
		[return: MarshalAs(UnmanagedType.BStr)]
		string GetTrack([In] [Out] ref short TrackNum);

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(1610809347)]
		[return: MarshalAs(UnmanagedType.BStr)]
		string GetFName();

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(1610809348)]
		[return: MarshalAs(UnmanagedType.BStr)]
		string GetLName();

		/// <summary>
		/// DirectionBack is a VARIANT passed by reference, and Optional marks it as one that
		/// callers who honour optional COM parameters may leave out. The other arguments are passed
		/// in only, with the two text arguments sent as BSTR.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(1610809349)]
		[return: MarshalAs(UnmanagedType.BStr)]
		string FindElement([In] short TrackNum, [In] [MarshalAs(UnmanagedType.BStr)] string RefChar, [In] short Displacement, [In] [MarshalAs(UnmanagedType.BStr)] string NumDigits, [In] [Out] [Optional] [MarshalAs(UnmanagedType.Struct)] ref object DirectionBack);

		/// <summary>
		/// Key is an in/out BSTR, so the callee can replace the caller's string. strDefault is a
		/// VARIANT and may carry any type, not only a string.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(1610809350)]
		[return: MarshalAs(UnmanagedType.BStr)]
		string GetDefSetting([In] [Out] [MarshalAs(UnmanagedType.BStr)] ref string Key, [In] [Optional] [MarshalAs(UnmanagedType.Struct)] object strDefault);

		/// <summary>
		/// Both Key and Setting are passed by reference, so the caller's strings may come back
		/// changed after the call.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(1610809351)]
		[return: MarshalAs(UnmanagedType.BStr)]
		string SaveDefSetting([In] [Out] [MarshalAs(UnmanagedType.BStr)] ref string Key, [In] [Out] [MarshalAs(UnmanagedType.BStr)] ref string Setting);

		/// <summary>
		/// Returns a 16-bit value rather than a string. What that value means is set by the COM
		/// object.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(1610809352)]
		short ClearBuffer();

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(1610809353)]
		[return: MarshalAs(UnmanagedType.BStr)]
		string About();

		/// <summary>
		/// By default, bool on a COM interface is marshalled as a two-byte VARIANT_BOOL and turned
		/// back into a .NET bool.
		/// </summary>
		[DispId(1745027072)]
		bool PortOpen
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027072)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027072)]
			[param: In]
			set;
		}

		/// <summary>
		/// The int properties are 32-bit COM LONG values.
		/// </summary>
		[DispId(1745027087)]
		int MPrintLen
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027087)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027087)]
			[param: In]
			set;
		}

		/// <summary>
		/// This is a VARIANT, so the .NET type that comes back depends on what the COM object
		/// stores. Check it before casting.
		/// </summary>
		[DispId(1745027086)]
		object MPrintData
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027086)]
			[return: MarshalAs(UnmanagedType.Struct)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027086)]
			[param: In]
			[param: MarshalAs(UnmanagedType.Struct)]
			set;
		}

		[DispId(1745027085)]
		int SequenceNumber
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027085)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027085)]
			[param: In]
			set;
		}

		[DispId(1745027084)]
		int MPrintStatus
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027084)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027084)]
			[param: In]
			set;
		}

		[DispId(1745027083)]
		string DeviceSerialNum
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027083)]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027083)]
			[param: In]
			[param: MarshalAs(UnmanagedType.BStr)]
			set;
		}

		[DispId(1745027082)]
		string CardEncodeType
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027082)]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027082)]
			[param: In]
			[param: MarshalAs(UnmanagedType.BStr)]
			set;
		}

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(1610809365)]
		[return: MarshalAs(UnmanagedType.BStr)]
		string MagnePrintDataHexString();

		/// <summary>
		/// It is declared like CardData, with the same BStr marshalling, but it has its own DispId
		/// and its own vtable slots.
		/// </summary>
		[DispId(1745027104)]
		string CardDataMasked
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027104)]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027104)]
			[param: In]
			[param: MarshalAs(UnmanagedType.BStr)]
			set;
		}

		/// <summary>
		/// SessionID is a VARIANT like MPrintData, so its runtime type is not fixed by this
		/// declaration.
		/// </summary>
		[DispId(1745027103)]
		object SessionID
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027103)]
			[return: MarshalAs(UnmanagedType.Struct)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027103)]
			[param: In]
			[param: MarshalAs(UnmanagedType.Struct)]
			set;
		}

		/// <summary>
		/// The three track-length properties and their masked versions all use the same int get/set
		/// pattern. Only the DispId and the position in the vtable tell them apart.
		/// </summary>
		[DispId(1745027102)]
		int Track1Length
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027102)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027102)]
			[param: In]
			set;
		}

		[DispId(1745027101)]
		int Track2Length
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027101)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027101)]
			[param: In]
			set;
		}

		[DispId(1745027100)]
		int Track3Length
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027100)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027100)]
			[param: In]
			set;
		}

		[DispId(1745027099)]
		int Track1LengthMasked
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027099)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027099)]
			[param: In]
			set;
		}

		[DispId(1745027098)]
		int Track2LengthMasked
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027098)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027098)]
			[param: In]
			set;
		}

		[DispId(1745027097)]
		int Track3LengthMasked
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027097)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027097)]
			[param: In]
			set;
		}

		[DispId(1745027096)]
		string DUKPTKSN
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027096)]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027096)]
			[param: In]
			[param: MarshalAs(UnmanagedType.BStr)]
			set;
		}

		[DispId(1745027095)]
		string SwipeCommandOutput
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027095)]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027095)]
			[param: In]
			[param: MarshalAs(UnmanagedType.BStr)]
			set;
		}

		/// <summary>
		/// Takes the same by-reference short as GetTrack, so the COM side may rewrite the caller's
		/// track number here too.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(1610809377)]
		[return: MarshalAs(UnmanagedType.BStr)]
		string GetTrackMasked([In] [Out] ref short TrackNum);

		/// <summary>
		/// Has the same parameter list and marshalling as FindElement, including the optional
		/// by-reference VARIANT, but it uses a separate DispId and vtable slot.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(1610809378)]
		[return: MarshalAs(UnmanagedType.BStr)]
		string FindElementMasked([In] short TrackNum, [In] [MarshalAs(UnmanagedType.BStr)] string RefChar, [In] short Displacement, [In] [MarshalAs(UnmanagedType.BStr)] string NumDigits, [In] [Out] [Optional] [MarshalAs(UnmanagedType.Struct)] ref object DirectionBack);

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(1610809384)]
		[return: MarshalAs(UnmanagedType.BStr)]
		string SessionIDHexString();

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(1610809385)]
		[return: MarshalAs(UnmanagedType.BStr)]
		string GetFNameMasked();

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(1610809386)]
		[return: MarshalAs(UnmanagedType.BStr)]
		string GetLNameMasked();

		[DispId(1745027094)]
		string ReaderID
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027094)]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027094)]
			[param: In]
			[param: MarshalAs(UnmanagedType.BStr)]
			set;
		}

		/// <summary>
		/// OutPutData is a VARIANT passed by reference, so the COM object writes its output into
		/// the caller's object. The int return value is separate from that output.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(1610809389)]
		int USBSwipe_Command([In] [MarshalAs(UnmanagedType.BStr)] string CommandString, [In] [Out] [MarshalAs(UnmanagedType.Struct)] ref object OutPutData);

		/// <summary>
		/// Its signature is the same as USBSwipe_Command, so the compiler cannot catch a call made
		/// to the wrong one. Only the declaration order and the DispId decide which one runs.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(1610809390)]
		int USBSwipe_CommandWithLength([In] [MarshalAs(UnmanagedType.BStr)] string CommandString, [In] [Out] [MarshalAs(UnmanagedType.Struct)] ref object OutPutData);

		/// <summary>
		/// Like the other VARIANT properties, the runtime type of Track2Hash is chosen by the COM
		/// object.
		/// </summary>
		[DispId(1745027119)]
		object Track2Hash
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027119)]
			[return: MarshalAs(UnmanagedType.Struct)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1745027119)]
			[param: In]
			[param: MarshalAs(UnmanagedType.Struct)]
			set;
		}

		/// <summary>
		/// This is the last declared member, so it maps to the final vtable slot of this interface.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(1610809397)]
		[return: MarshalAs(UnmanagedType.BStr)]
		string TK2HashHexString();
	}
}
