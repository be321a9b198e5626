using SeldeVia.SignalTrader.Core.Entities;
using SeldeVia.SignalTrader.Core.Enums;

namespace SeldeVia.SignalTrader.Core.Events;

public sealed record PositionUpdatedEvent(Account Account, string Symbol, TradeType Side, decimal Quantity,
    decimal AveragePrice, decimal UnrealizedPnl);
