namespace SeldeVia.SignalTrader.Core.Events;

public sealed record LogEvent(string Level, string Message, string Source)
{
    public static LogEvent Information(string message, string source) => new("Information", message, source);
}
