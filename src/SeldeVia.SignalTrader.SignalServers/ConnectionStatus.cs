namespace SeldeVia.SignalTrader.SignalServers;

public enum ConnectionStatus
{
    Connected,
    Reconnected,
    Reconnecting,
    Disconnected
}
