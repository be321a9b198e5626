namespace SeldeVia.SignalTrader.Core.Enums;

public enum ConnectionStatus
{
    Disconnected,
    Connecting,
    Connected
}
