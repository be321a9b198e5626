using SeldeVia.SignalTrader.Core.Entities;

namespace SeldeVia.SignalTrader.Core.Events;

public sealed record OrderExecutedEvent(Order Order);
