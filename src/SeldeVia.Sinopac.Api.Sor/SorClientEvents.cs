/*
 * What SorClient raises from the native callbacks, each with the client that raised it.
 */
namespace SeldeVia.Sinopac.Api.Sor;

public delegate void OnSorConnection(SorClient sender, string message);

public delegate void OnSorConnected(SorClient sender);

public delegate void OnSorUnknownMessageCodeEvent(SorClient sender, uint messageCode, nint pkPtr, uint pksz);

public delegate void OnSorChangePasswordResultEvent(SorClient sender, string user, string result);

public delegate void OnSorRequestAckEvent(SorClient sender, uint messageCode, string result);

public delegate void OnSorReportEvent(SorClient sender, string result);

public delegate void OnSorClientDeleteEvent(SorClient sender);
