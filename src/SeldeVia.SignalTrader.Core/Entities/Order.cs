using SeldeVia.SignalTrader.Core.Enums;

namespace SeldeVia.SignalTrader.Core.Entities;

/// <summary>
/// An order as its latest report tells it. Status is the brokerage's own order status code.
/// </summary>
public sealed record Order(string OrderNumber, string Symbol, TradeType Side, decimal Price, decimal Quantity,
    decimal FilledQuantity, int Status);
