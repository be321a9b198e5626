/*
 * Gives every brokerage adapter a shared shell: a name, a replaceable options dictionary, a
 * connection status that starts as Disconnected, and six events. Subclasses supply the connect,
 * account, order and position operations. They report back through the protected ChangeStatus and
 * Raise helpers, which invoke the matching event only when a handler is attached. Each Raise
 * helper passes on the sender it is given instead of this.
 */
using SeldeVia.SignalTrader.Core.Abstraction;
using SeldeVia.SignalTrader.Core.Entities;
using SeldeVia.SignalTrader.Core.Enums;
using SeldeVia.SignalTrader.Core.Events;
using SeldeVia.SignalTrader.Core.ValueObjects;

namespace SeldeVia.SignalTrader.Brokerages;

public abstract class BrokerageBase : IBrokerage
{
	public string Name { get; protected set; }
	public Dictionary<string, object> ConnectionOptions { get; protected set; }
	public ConnectionStatus Status { get; protected set; }

	public event EventHandler<LogEvent> Log;
	public event EventHandler<ErrorEvent> Error;
	public event EventHandler<ConnectionStatusChangedEvent> ConnectionStatusChanged;
	public event EventHandler<AccountUpdatedEvent> AccountUpdated;
	public event EventHandler<PositionUpdatedEvent> PositionUpdated;
	public event EventHandler<OrderExecutedEvent> OrderExecuted;

	/// <summary>
	/// Status is set to Disconnected directly, without raising ConnectionStatusChanged, because no
	/// outside handler can be attached while the constructor runs.
	/// </summary>
	protected BrokerageBase(string name, Dictionary<string, object> connectionOptions)
	{
		Name = name;
		ConnectionOptions = connectionOptions;
		Status = ConnectionStatus.Disconnected;
	}

	public abstract UserCredentials GetCredentials();

	/// <summary>
	/// Status is assigned before the event fires, so a handler reading Status sees the new value;
	/// the event carries Name along with the status.
	/// </summary>
	protected void ChangeStatus(ConnectionStatus status)
	{
		Status = status;
		ConnectionStatusChanged?.Invoke(this, new ConnectionStatusChangedEvent(Name, Status));
	}

	/// <summary>
	/// Only swaps the dictionary reference and does not reconnect; BrokerageService calls
	/// ConnectAsync right after this.
	/// </summary>
	public void UpdateConnectionOptions(Dictionary<string, object> connectionOptions)
	{
		ConnectionOptions = connectionOptions;
	}

	public abstract Task CancelOrderAsync();

	public abstract Task ConnectAsync();	

	public abstract Task DisconnectAsync();

	public abstract Task<IEnumerable<Account>> GetAccountsAsync();

	public abstract Task GetExecutionsAsync();

	public abstract Task<IReadOnlyCollection<Order>> GetOrdersAsync();

	public abstract Task GetPositionsAsync(Account account);

	public abstract Task GetTradesAsync();

	public abstract Task ModifyOrderAsync();

	public abstract Task GetAccountBalancesAsync(Account account);

	/// <summary>
	/// Leaving out the optional arguments gives a limit order at price 0 with TimeInForce.Fil.
	/// </summary>
	public abstract Task PlaceOrderAsync(Account account, TradeType tradeType, string symbol, decimal quantity,
		decimal price = 0, OrderType orderType = OrderType.Limit, TimeInForce timeInForce = TimeInForce.Fil);

	/// <summary>
	/// Wraps the message as an information-level LogEvent tagged with this brokerage's Name.
	/// </summary>
	protected virtual void RaiseInformation(IBrokerage sender, string message)
	{
		Log?.Invoke(sender, LogEvent.Information(message, Name));
	}

	protected virtual void RaiseError(IBrokerage sender, int errorCode, string errorMessage)
	{
		Error?.Invoke(sender, new ErrorEvent(errorCode, errorMessage));
	}

	protected virtual void RaiseAccountUpdateEvent(IBrokerage sender, AccountUpdatedEvent e)
	{
		AccountUpdated?.Invoke(sender, e);
	}

	protected virtual void RaisePositionUpdatedEvent(IBrokerage sender, PositionUpdatedEvent e)
	{
		PositionUpdated?.Invoke(sender, e);
	}

	protected virtual void RaiseOrderExecutedEvent(IBrokerage sender, OrderExecutedEvent e)
	{
		OrderExecuted?.Invoke(sender, e);
	}
}
