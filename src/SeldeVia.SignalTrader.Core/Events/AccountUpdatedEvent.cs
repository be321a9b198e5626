using SeldeVia.SignalTrader.Core.Entities;

namespace SeldeVia.SignalTrader.Core.Events;

/// <summary>
/// An account's balance as the brokerage reports it.
/// </summary>
public sealed record AccountUpdatedEvent(Account Account, string Currency, decimal Balance, decimal Equity,
    decimal UnrealizedPnl, decimal RealizedPnl, decimal InitialMargin, decimal MaintenanceMargin);
