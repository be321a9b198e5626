/*
 * Immutable position snapshot whose market price and profit-and-loss may be null.
 */
namespace SeldeVia.SignalTrader.SignalServers.Contracts;

public sealed record PositionDetail(
    string Symbol,
    int Qty,
    decimal AveragePrice,
    decimal? MarketPrice,
    decimal? Pnl,
    DateTime Datetime
);
