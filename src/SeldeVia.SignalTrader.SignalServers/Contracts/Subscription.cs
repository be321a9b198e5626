/*
 * Two subscription records that differ only in expiry type: DateTime versus DateTimeOffset.
 */
namespace SeldeVia.SignalTrader.SignalServers.Contracts;

public sealed record Subscription(string UserId, int StrategyId, DateTime ExpiredAt);

public sealed record SubscriptionResponse(string UserId, int StrategyId, DateTimeOffset ExpiredAt);
