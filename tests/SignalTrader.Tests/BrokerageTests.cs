/*
 * Tests the Sinopac Futures brokerage through BrokerageService, with a new service and sign-in for
 * each test, since xUnit builds a new instance and runs its set-up per test. Set-up records every
 * connection status and order execution, then waits until a balance query is answered so that
 * reports replayed at sign-in are cleared before a test looks at executions. Tear-down disconnects
 * only when the brokerage is still connected.
 */
using System.Collections.Concurrent;
using SeldeVia.SignalTrader.Brokerages;
using SeldeVia.SignalTrader.Core.Abstraction;
using SeldeVia.SignalTrader.Core.Entities;
using SeldeVia.SignalTrader.Core.Enums;
using SeldeVia.SignalTrader.Core.Events;
using SeldeVia.SignalTrader.Core.ValueObjects;

namespace SignalTrader.Tests;

public sealed class BrokerageTests : IAsyncLifetime
{
    private const string Sinopac = "Sinopac Futures";
    private readonly BrokerageService _service = new();
    private readonly ConcurrentQueue<ConnectionStatus> _statuses = new();
    private readonly ConcurrentQueue<OrderExecutedEvent> _executions = new();

    /// <summary>
    /// The defaults are the user the set-up signs in with; tests pass another password or user to
    /// sign in differently.
    /// </summary>
    private static Dictionary<string, object> Options(string password = "sor4234", string user = "D423456789") => new()
    {
        ["Address"] = "127.0.0.1:7500", ["SystemId"] = "FUT", ["UserId"] = user, ["Password"] = password
    };

    private IBrokerage Brokerage => _service.Brokerages[Sinopac];

    public async Task InitializeAsync()
    {
        _service.ConnectionStatusChanged += (_, e) => _statuses.Enqueue(e.Status);
        _service.OrderExecuted += (_, e) => _executions.Enqueue(e);
        await _service.ConnectAsync(Sinopac, Options());
        // A balance query answered means the sign-in's replay of earlier reports is over.
        var settled = new TaskCompletionSource();
        _service.AccountUpdated += (_, _) => settled.TrySetResult();
        await Brokerage.GetAccountBalancesAsync((await Brokerage.GetAccountsAsync()).Single());
        // Fails with a timeout instead of hanging when no AccountUpdated arrives.
        await settled.Task.WaitAsync(StandIn.Timeout);
        // Executions raised by the replay are dropped, so tests see only the ones they cause.
        _executions.Clear();
    }

    public async Task DisposeAsync()
    {
        // A test may already have disconnected or failed to sign in again, and then nothing is
        // done here.
        if (Brokerage.Status == ConnectionStatus.Connected)
            await _service.DisconnectAsync(Sinopac);
    }

    [Fact]
    public async Task ConnectSignsInAndASecondCallConnectsWithTheNewOptions()
    {
        var logs = new ConcurrentQueue<LogEvent>();
        _service.Log += (_, e) => logs.Enqueue(e);
        var options = Options("sor6234", "F623456789");

        await _service.ConnectAsync(Sinopac, options);

        Assert.Same(options, Brokerage.ConnectionOptions);
        // The set-up's connect gives the first Connecting and Connected, the second connect the
        // next pair, with no Disconnected between them.
        Assert.Equal([ConnectionStatus.Connecting, ConnectionStatus.Connected, ConnectionStatus.Connecting, ConnectionStatus.Connected], _statuses);
        Assert.Contains(logs, log => log.Message.StartsWith("F623456789 signed in") && log.Source == Sinopac);
        // The account now comes from the second user's sign-in: 9806234 rather than the default
        // user's 9804234.
        Assert.Equal(new Account("F002000", "9806234", ""), Assert.Single(await Brokerage.GetAccountsAsync()));
    }

    [Fact]
    public async Task UnknownProviderIsNotSupported()
    {
        await Assert.ThrowsAsync<BrokerageNotSupportedException>(() => _service.ConnectAsync("Unknown Futures", Options()));
    }

    [Fact]
    public async Task DisconnectThenARefusedSignInRaisesErrorAndEndsDisconnected()
    {
        await _service.DisconnectAsync(Sinopac);
        Assert.Equal(ConnectionStatus.Disconnected, Brokerage.Status);
        var errors = new ConcurrentQueue<ErrorEvent>();
        _service.Error += (_, e) => errors.Enqueue(e);

        await _service.ConnectAsync(Sinopac, Options("wrong"));

        // Exactly one error is raised, with code 20004, and the status stays Disconnected.
        Assert.Equal(20004, Assert.Single(errors).Code);
        Assert.Equal(ConnectionStatus.Disconnected, Brokerage.Status);
    }

    [Fact]
    public async Task AccountsComeFromTheSignIn()
    {
        Assert.Equal(new Account("F002000", "9804234", ""), Assert.Single(await Brokerage.GetAccountsAsync()));
    }

    [Fact]
    public async Task BalanceArrivesAsAccountUpdated()
    {
        var account = (await Brokerage.GetAccountsAsync()).Single();
        var updated = new TaskCompletionSource<AccountUpdatedEvent>();
        _service.AccountUpdated += (_, e) => updated.TrySetResult(e);

        await Brokerage.GetAccountBalancesAsync(account);

        var balance = await updated.Task.WaitAsync(StandIn.Timeout);
        Assert.Equal((account, "TWD", 800000m), (balance.Account, balance.Currency, balance.Balance));
    }

    [Fact]
    public async Task PlacedOrderIsExecutedAsReportsArriveAndShowsInOrdersAndPositions()
    {
        var account = (await Brokerage.GetAccountsAsync()).Single();
        var updated = new TaskCompletionSource<PositionUpdatedEvent>();
        _service.PositionUpdated += (_, e) => updated.TrySetResult(e);

        await Brokerage.PlaceOrderAsync(account, TradeType.Buy, "TXFL6", 2, 22950m, OrderType.Limit, TimeInForce.Rod);
        // Waits for an execution with status 2; the assertions below expect exactly statuses 1
        // then 2.
        await StandIn.EventuallyAsync(() => _executions.Any(e => e.Order.Status == 2));
        await Brokerage.GetPositionsAsync(account);

        var order = _executions.Last().Order;
        Assert.Equal([1, 2], _executions.Select(e => e.Order.Status));
        Assert.Equal(("TXFL6", TradeType.Buy, 22950m, 2m, 2m), (order.Symbol, order.Side, order.Price, order.Quantity, order.FilledQuantity));
        Assert.Contains(order, await Brokerage.GetOrdersAsync());
        // Every order the brokerage lists, not only this one, must have status 2 by now.
        Assert.All(await Brokerage.GetOrdersAsync(), o => Assert.Equal(2, o.Status));
        var position = await updated.Task.WaitAsync(StandIn.Timeout);
        Assert.Equal((account, "TXFL6", TradeType.Buy), (position.Account, position.Symbol, position.Side));
        // Only checked to be at least the 2 just bought, so a position held before also passes.
        Assert.True(position.Quantity >= 2);
    }

    [Fact]
    public void CredentialsComeFromTheOptions()
    {
        // The user and password of the set-up's default options.
        Assert.Equal(new UserCredentials("D423456789", "sor4234"), Brokerage.GetCredentials());
    }
}
