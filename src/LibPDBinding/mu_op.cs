/*
 * Declares the callback signatures for a binding to the native Pd library. The internal Cdecl
 * delegates are shaped for native code to call, with strings marshalled as ANSI C strings and
 * argument lists passed as a count plus a raw pointer. The public delegates describe the same
 * events in managed types. Each hook has a public twin with the same name minus the Hook suffix.
 */
using System;
using System.Runtime.InteropServices;

namespace LibPDBinding
{
    /// <summary>
    /// Cdecl matches the native calling convention. A delegate instance handed to native code must
    /// stay referenced from managed code while it may still be called, or the garbage collector can
    /// free it.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate void LibPDPrintHook([In, MarshalAs(UnmanagedType.LPStr)]string text);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate void LibPDBangHook([In, MarshalAs(UnmanagedType.LPStr)]string recv);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate void LibPDFloatHook([In, MarshalAs(UnmanagedType.LPStr)]string recv, float x);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate void LibPDSymbolHook([In, MarshalAs(UnmanagedType.LPStr)]string recv, [In, MarshalAs(UnmanagedType.LPStr)]string sym);

    /// <summary>
    /// argc counts the arguments and argv is an untyped native pointer to them, which the receiver
    /// has to decode.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate void LibPDListHook([In, MarshalAs(UnmanagedType.LPStr)]string recv, int argc, IntPtr argv);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate void LibPDMessageHook([In, MarshalAs(UnmanagedType.LPStr)]string recv, [In, MarshalAs(UnmanagedType.LPStr)]string msg, int argc,
                                              IntPtr argv);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate void LibPDMidiByteHook(int port, int midiByte);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate void LibPDNoteOnHook(int channel, int pitch, int velocity);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate void LibPDControlChangeHook(int channel, int controller, int value);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate void LibPDProgramChangeHook(int channel, int value);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate void LibPDPitchbendHook(int channel, int value);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate void LibPDAftertouchHook(int channel, int value);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate void LibPDPolyAftertouchHook(int channel, int pitch, int value);

    public delegate void LibPDPrint(String text);

    public delegate void LibPDBang(String recv);

    public delegate void LibPDFloat(String recv, float x);

    public delegate void LibPDSymbol(String recv, String sym);

    /// <summary>
    /// Managed list and message callbacks take the arguments as an Object array in place of the
    /// native argc and argv pair.
    /// </summary>
    public delegate void LibPDList(String recv, Object[] args);

    public delegate void LibPDMessage(String recv, String msg, Object[] args);

    public delegate void LibPDMidiByte(int port, int midiByte);

    public delegate void LibPDNoteOn(int channel, int pitch, int velocity);

    public delegate void LibPDControlChange(int channel, int controller, int value);

    public delegate void LibPDProgramChange(int channel, int value);

    public delegate void LibPDPitchbend(int channel, int value);

    public delegate void LibPDAftertouch(int channel, int value);

    public delegate void LibPDPolyAftertouch(int channel, int pitch, int value);
}
