/*
 * Keeps one adapter per brokerage and relays all of its events through the service's own handler
 * fields. On first use, ConnectAsync creates and wires an adapter through BrokerageFactory; on
 * later calls it refreshes the stored adapter's options. It connects the adapter in both cases.
 * DisconnectAsync disconnects a stored adapter but keeps it for reuse.
 */
using System.Collections.Immutable;

using SeldeVia.SignalTrader.Core.Abstraction;
using SeldeVia.SignalTrader.Core.Events;

namespace SeldeVia.SignalTrader.Brokerages;

public sealed class BrokerageService
{
	private readonly Dictionary<string, IBrokerage> _brokerages = new();

	/// <summary>
	/// Builds a new immutable snapshot on every read, so callers cannot change the internal
	/// dictionary.
	/// </summary>
	public IReadOnlyDictionary<string, IBrokerage> Brokerages => _brokerages.ToImmutableDictionary();

	public EventHandler<ErrorEvent> Error;
	public EventHandler<LogEvent> Log;
	public EventHandler<ConnectionStatusChangedEvent> ConnectionStatusChanged;
	public EventHandler<AccountUpdatedEvent> AccountUpdated;
	public EventHandler<PositionUpdatedEvent> PositionUpdated;
	public EventHandler<OrderExecutedEvent> OrderExecuted;

	public BrokerageService()
	{
	}

	public async Task ConnectAsync(string connectionProvider, Dictionary<string, object> options)
	{
		// Lookup uses connectionProvider, but entries are stored under brokerage.Name, so a stored
		// adapter is found again only when the two strings are equal.
		_brokerages.TryGetValue(connectionProvider, out var brokerage);

		if (brokerage is null)
		{
			// 連線以前沒連線過，需要重新新增進來
			brokerage = BrokerageFactory.Create(connectionProvider, options);

			//Assign event
			brokerage.Error += (sender, e) => Error?.Invoke(sender, e);
			// Each lambda reads the service field when the event fires, so handlers added to the
			// service after connecting still receive events.
			brokerage.Log += (sender, e) => Log?.Invoke(sender, e);
			brokerage.ConnectionStatusChanged += (sender, e) => ConnectionStatusChanged?.Invoke(sender, e);
			brokerage.AccountUpdated += (sender, e) => AccountUpdated?.Invoke(sender, e);
			brokerage.PositionUpdated += (sender, e) => PositionUpdated?.Invoke(sender, e);
			brokerage.OrderExecuted += (sender, e) => OrderExecuted?.Invoke(sender, e);

			// Add throws if an entry with this Name is already present.
			_brokerages.Add(brokerage.Name, brokerage);
			// Handlers are wired before connecting, so status and log events raised during the
			// connect reach the service's subscribers.
			await brokerage.ConnectAsync();
		}
		else
		{
			// 以前用過這個 provider 連線，可能只是要更新連線參數
			brokerage.UpdateConnectionOptions(options);
			await brokerage.ConnectAsync();
		}
	}

	public async Task DisconnectAsync(string connectionProvider)
	{
		// An unknown provider is ignored without error.
		_brokerages.TryGetValue(connectionProvider, out var brokerage);

		if (brokerage is null)
			return;

		// The adapter stays in the dictionary, so a later ConnectAsync takes the reuse branch and
		// keeps the same event wiring.
		await brokerage.DisconnectAsync();
	}
}
