using SeldeVia.SignalTrader.Core.Entities;
using SeldeVia.SignalTrader.Core.Enums;
using SeldeVia.SignalTrader.Core.Events;
using SeldeVia.SignalTrader.Core.ValueObjects;

namespace SeldeVia.SignalTrader.Core.Abstraction;

/// <summary>
/// A brokerage account connection: sign-in, accounts, balances, positions and orders.
/// </summary>
public interface IBrokerage
{
    string Name { get; }
    Dictionary<string, object> ConnectionOptions { get; }
    ConnectionStatus Status { get; }

    event EventHandler<LogEvent> Log;
    event EventHandler<ErrorEvent> Error;
    event EventHandler<ConnectionStatusChangedEvent> ConnectionStatusChanged;
    event EventHandler<AccountUpdatedEvent> AccountUpdated;
    event EventHandler<PositionUpdatedEvent> PositionUpdated;
    event EventHandler<OrderExecutedEvent> OrderExecuted;

    UserCredentials GetCredentials();

    void UpdateConnectionOptions(Dictionary<string, object> connectionOptions);

    Task ConnectAsync();

    Task DisconnectAsync();

    Task<IEnumerable<Account>> GetAccountsAsync();

    Task GetAccountBalancesAsync(Account account);

    Task GetPositionsAsync(Account account);

    Task<IReadOnlyCollection<Order>> GetOrdersAsync();

    Task PlaceOrderAsync(Account account, TradeType tradeType, string symbol, decimal quantity,
        decimal price = 0, OrderType orderType = OrderType.Limit, TimeInForce timeInForce = TimeInForce.Fil);

    Task CancelOrderAsync();

    Task ModifyOrderAsync();

    Task GetExecutionsAsync();

    Task GetTradesAsync();
}
