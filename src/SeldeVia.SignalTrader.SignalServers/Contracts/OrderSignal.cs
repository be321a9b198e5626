/*
 * Immutable record for one order signal pushed by the server's OrderSignalReceived hub message.
 */
using System;

namespace SeldeVia.SignalTrader.SignalServers.Contracts;

public sealed record OrderSignal(int StrategyId, string Symbol, int Qty, string Bs,
    decimal Price, DateTime Datetime);
