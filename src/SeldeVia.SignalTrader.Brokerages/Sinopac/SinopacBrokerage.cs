using System.Collections.Concurrent;
using System.Globalization;

using SeldeVia.Sinopac.Api.Sor;
using SeldeVia.Sinopac.Api.Sor.Messages;
using SeldeVia.Sinopac.Api.Sor.Models;
using SeldeVia.SignalTrader.Core.Entities;
using SeldeVia.SignalTrader.Core.Enums;
using SeldeVia.SignalTrader.Core.Events;
using SeldeVia.SignalTrader.Core.ValueObjects;

namespace SeldeVia.SignalTrader.Brokerages.Sinopac;

/// <summary>
/// Sinopac futures through the SOR order-routing client. ConnectionOptions: Address, SystemId,
/// UserId and Password of the sign-in.
/// </summary>
public sealed class SinopacBrokerage : BrokerageBase
{
	public const string BrokerageName = "Sinopac Futures";

	private readonly SorClient _client = new();
	private readonly ConcurrentDictionary<string, Order> _orders = new();
	private TaskCompletionSource _connecting = new();
	private TaskCompletionSource _disconnecting = new();

	public SinopacBrokerage(Dictionary<string, object> connectionOptions)
		: base(BrokerageName, connectionOptions)
	{
		_client.OnConnected = _ =>
		{
			ChangeStatus(ConnectionStatus.Connected);
			RaiseInformation(this, $"{Option("UserId")} signed in, accounts: {string.Join(", ", _client.GetAccounts())}");
			_connecting.TrySetResult();
		};
		_client.OnConnection = (_, message) =>
		{
			if (message == SorClient.ServerReachedMessage)
				return;
			ChangeStatus(ConnectionStatus.Disconnected);
			_connecting.TrySetResult();
		};
		_client.Disconnected = () =>
		{
			ChangeStatus(ConnectionStatus.Disconnected);
			RaiseInformation(this, $"{Option("UserId")} disconnected");
			_disconnecting.TrySetResult();
		};
		_client.Error = (code, message) => RaiseError(this, code, message);
		_client.DomesticBalanceMessageReceived += OnBalance;
		_client.DomesticPositionMessageReceived += OnPosition;
		_client.OrderMessageReceived += OnOrderMessage;
	}

	private string Option(string key) =>
		ConnectionOptions.TryGetValue(key, out var value) ? value?.ToString() ?? string.Empty : string.Empty;

	public override UserCredentials GetCredentials() => new(Option("UserId"), Option("Password"));

	/// <summary>
	/// Done when the sign-in is accepted (Connected) or refused (an Error, then Disconnected).
	/// </summary>
	public override async Task ConnectAsync()
	{
		_connecting = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
		ChangeStatus(ConnectionStatus.Connecting);
		_client.Connect(Option("Address"), Option("SystemId"), Option("UserId"), Option("Password"));
		await _connecting.Task;
	}

	public override async Task DisconnectAsync()
	{
		_disconnecting = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
		_client.Disconnect();
		await _disconnecting.Task;
	}

	public override Task<IEnumerable<Account>> GetAccountsAsync() =>
		Task.FromResult<IEnumerable<Account>>(_client.GetAccounts()
			.Select(account => new Account(account.BrokerId, account.Number, account.SubAccountNumber))
			.ToList());

	/// <summary>
	/// The answer arrives as AccountUpdated.
	/// </summary>
	public override Task GetAccountBalancesAsync(Account account)
	{
		_client.QueryBalanceDomestic(new QueryBalanceDomesticRequest(_client.QueryId)
			.Account(SorAccountOf(account))
			.CurrencyCode(DomesticCurrencyCode.TWD));
		return Task.CompletedTask;
	}

	/// <summary>
	/// Each open position arrives as PositionUpdated.
	/// </summary>
	public override Task GetPositionsAsync(Account account)
	{
		_client.QueryPositionDomestic(new QueryPositionDomesticRequest(_client.QueryId)
			.Account(SorAccountOf(account))
			.IsSummary(false));
		return Task.CompletedTask;
	}

	/// <summary>
	/// Each report of the order arrives as OrderExecuted.
	/// </summary>
	public override Task PlaceOrderAsync(Account account, TradeType tradeType, string symbol, decimal quantity,
		decimal price = 0, OrderType orderType = OrderType.Limit, TimeInForce timeInForce = TimeInForce.Fil)
	{
		_client.PlaceOrderDomestic(
			SorAccountOf(account),
			tradeType == TradeType.Buy ? SorOrderSide.Buy : SorOrderSide.Sell,
			symbol,
			(int)quantity,
			orderType == OrderType.Market ? SorOrderType.Market : SorOrderType.Limit,
			timeInForce switch
			{
				TimeInForce.Rod => SorTimeInForce.Rod,
				TimeInForce.Ioc => SorTimeInForce.Ioc,
				_ => SorTimeInForce.Fok
			},
			price);
		return Task.CompletedTask;
	}

	public override Task<IReadOnlyCollection<Order>> GetOrdersAsync() =>
		Task.FromResult<IReadOnlyCollection<Order>>(_orders.Values.ToList());

	public override Task CancelOrderAsync() => throw new NotSupportedException();

	public override Task ModifyOrderAsync() => throw new NotSupportedException();

	public override Task GetExecutionsAsync() => throw new NotSupportedException();

	public override Task GetTradesAsync() => throw new NotSupportedException();

	/// <summary>
	/// The signed-in account of that number, which knows how its orders are signed.
	/// </summary>
	private SorAccount SorAccountOf(Account account) =>
		_client.GetAccounts().FirstOrDefault(a => a.BrokerId == account.BrokerId && a.Number == account.Number)
		?? new SorAccount(account.BrokerId, account.Number, account.SubAccountNumber);

	private Account AccountOf(string brokerId, string number) =>
		new(brokerId, number, _client.GetAccounts().FirstOrDefault(a => a.Number == number)?.SubAccountNumber ?? string.Empty);

	private static decimal Number(string text) =>
		decimal.TryParse(text, NumberStyles.Number, CultureInfo.InvariantCulture, out var value) ? value : 0;

	private void OnBalance(object sender, DomesticBalanceMessage message) =>
		RaiseAccountUpdateEvent(this, new AccountUpdatedEvent(AccountOf(message.BrokerId, message.AccountNumber),
			message.CurrencyCode, message.Balance, message.Equity, message.UnrealizedPnlFutures,
			message.RealizedPnlFutures, message.InitialMargins, message.MaintenanceMargins));

	private void OnPosition(object sender, DomesticPositionMessage message) =>
		RaisePositionUpdatedEvent(this, new PositionUpdatedEvent(AccountOf(message.BrokerId, message.AccountNumber),
			message.Symbol, message.Side == "S" ? TradeType.Sell : TradeType.Buy, message.Quantity,
			message.AveragePrice, message.UnrealizedPnl));

	private void OnOrderMessage(object sender, OrderMessage message)
	{
		var order = new Order(message.OrdNo, message.Symbol, message.Side == "S" ? TradeType.Sell : TradeType.Buy,
			Number(message.DealPri) != 0 ? Number(message.DealPri) : Number(message.Pri),
			Number(message.OrgQty), Number(message.CumQty), message.OrderStatus);
		_orders[message.OriginalSorRID] = order;
		RaiseOrderExecutedEvent(this, new OrderExecutedEvent(order));
	}
}
