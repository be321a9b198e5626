namespace SeldeVia.SignalTrader.Core.Events;

public sealed record ErrorEvent(int Code, string Message);
