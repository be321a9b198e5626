using System;

namespace SeldeVia.SignalTrader.SignalServers.Contracts;

public sealed record Transaction(int StrategyId, string Symbol, int Qty, string Bs,
    decimal Price, DateTime Datetime);
