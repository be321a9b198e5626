/*
 * The callbacks handed to the native create call, in the order the native client reads them, and
 * the delegate types it calls them through. Strings arrive as native ANSI (UTF-8) strings.
 */
using System.Runtime.InteropServices;

namespace SeldeVia.Sinopac.Api.Sor;

[StructLayout(LayoutKind.Sequential)]
internal struct CSorClientDelegates
{
    public SorUnknownMessageCodeCallback? OnSorUnknownMessageCode;
    public SorConnectionCallback? OnSorConnection;
    public SorConnectedCallback? OnSorConnected;
    public SorTaskResultCallback? OnSorTaskResult;
    public SorChangePasswordResultCallback? OnSorChangePasswordResult;
    public SorRequestAckCallback? OnSorRequestAckCallback;
    public SorReportCallback? OnSorReport;
    public SorClientDeletedCallback? OnSorClientDeletedDelegate;
}

[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
internal delegate void SorUnknownMessageCodeCallback(ref CSorClient sender, nint userData, uint messageCode, nint pkPtr, uint pksz);

[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
internal delegate void SorConnectionCallback(ref CSorClient sender, nint userData, string message);

[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
internal delegate void SorConnectedCallback(ref CSorClient sender, nint userData);

[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
internal delegate void SorTaskResultCallback(ref CSorClient sender, nint userData, ref CSorClient taskResult);

[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
internal delegate void SorChangePasswordResultCallback(ref CSorClient sender, nint userData, string user, string result);

[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
internal delegate void SorRequestAckCallback(ref CSorClient sender, nint userData, uint messageCode, string result);

[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
internal delegate void SorReportCallback(ref CSorClient sender, nint userData, string result);

[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
internal delegate void SorClientDeletedCallback(ref CSorClient sender, nint userData);
