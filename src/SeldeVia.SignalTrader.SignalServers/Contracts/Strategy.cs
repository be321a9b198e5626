/*
 * Immutable strategy description covering identity, account, symbol roots, bar settings, capital
 * and limits. Record equality compares TradingSymbolRoots and Tags by reference, not by contents.
 */
namespace SeldeVia.SignalTrader.SignalServers.Contracts;

public sealed record Strategy(
    int Id,
    string Name,
    string DisplayName,
    string UserAccount,
    string SymbolRoot,
    string[] TradingSymbolRoots,
    string Description,
    DateTime LaunchedDatetime,
    int BarInterval,
    string BarType,
    decimal InitialCapital,
    string Currency,
    int MaxPosition,
    DateTime UpdatedDatetime,
    List<string> Tags
);
