namespace SeldeVia.SignalTrader.Core.Entities;

/// <summary>
/// A brokerage account: the broker (branch) id, the account number and the sub-account.
/// </summary>
public sealed record Account(string BrokerId, string Number, string SubAccountNumber);
