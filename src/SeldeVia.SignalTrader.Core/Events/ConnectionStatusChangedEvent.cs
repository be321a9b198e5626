using SeldeVia.SignalTrader.Core.Enums;

namespace SeldeVia.SignalTrader.Core.Events;

public sealed record ConnectionStatusChangedEvent(string Name, ConnectionStatus Status);
