/*
 * Immutable record for one position change that the server pushes, linked to the log entry before
 * it.
 */
using System;

namespace SeldeVia.SignalTrader.SignalServers.Contracts;

public sealed record PositionChangeLog(Guid Id, Guid PreviousLogId, int StrategyId, string Symbol,
    int PreviousPosition, int CurrentPosition, decimal Price, DateTimeOffset Datetime);
