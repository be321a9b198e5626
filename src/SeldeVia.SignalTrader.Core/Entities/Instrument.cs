using SeldeVia.SignalTrader.Core.Enums;

namespace SeldeVia.SignalTrader.Core.Entities;

/// <summary>
/// A tradable product: its symbol, its name, the exchange that lists it and its kind.
/// </summary>
public sealed record Instrument(string Symbol, string Description, string Exchange, InstrumentType Type);
