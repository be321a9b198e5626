/*
 * Drives SignalServerClient against a SignalServer process that StandIn starts for each test. The
 * tests cover the hub connection and its callbacks, and the subscription lookup that returns its
 * list directly. Each test sets a callback property to complete a TaskCompletionSource, makes the
 * call, and awaits the result with StandIn.Timeout, so a missing answer fails the test instead of
 * hanging it. Every test begins with a fresh server process. Tests that need server state first
 * post signals over plain HTTP to /signals. Hub tests disconnect before asserting.
 */
using System.Net.Http.Json;
using Microsoft.Extensions.Configuration;
using SeldeVia.SignalTrader.SignalServers;
using SeldeVia.SignalTrader.SignalServers.Contracts;
using SeldeVia.SignalTrader.SignalServers.Exceptions;

namespace SignalTrader.Tests;

public class SignalServerClientTests
{
    /// <summary>
    /// Builds a client whose only configuration is SignalServer:BaseAddress, so every call the
    /// client makes goes to the given address.
    /// </summary>
    private static SignalServerClient ClientOf(string address) =>
        new(new ConfigurationBuilder()
            .AddInMemoryCollection(new Dictionary<string, string?> { ["SignalServer:BaseAddress"] = address })
            .Build());

    /// <summary>
    /// Connects as trader01 before returning, so the hub calls the tests make have an open
    /// connection; callbacks set afterwards still catch the answers to later calls.
    /// </summary>
    private static async Task<SignalServerClient> ConnectedClientAsync(StandIn server)
    {
        var client = ClientOf(server.Address);
        await client.ConnectAsync("trader01");
        return client;
    }

    /// <summary>
    /// Posts a signal for strategy 1 on TXFL6. EnsureSuccessStatusCode makes a rejected post fail
    /// the test at once, rather than surfacing later as a timeout on the answer.
    /// </summary>
    private static async Task PublishAsync(StandIn server, string bs, int qty, decimal price)
    {
        using var http = new HttpClient();
        var response = await http.PostAsJsonAsync($"{server.Address}/signals",
            new { StrategyId = 1, Symbol = "TXFL6", Qty = qty, Bs = bs, Price = price });
        response.EnsureSuccessStatusCode();
    }

    [Fact]
    public async Task ConnectHearsTheHeartbeatAndDisconnectCloses()
    {
        using var server = await StandIn.StartAsync("SignalServer");
        var client = ClientOf(server.Address);
        var statuses = new List<ConnectionStatus>();
        var closed = new TaskCompletionSource();
        var heartbeat = new TaskCompletionSource();
        // Records every status in order; Disconnected also releases the wait below, so the list is
        // complete before it is compared.
        client.ConnectionStatusChanged = status =>
        {
            statuses.Add(status);
            if (status == ConnectionStatus.Disconnected) closed.TrySetResult();
        };
        client.HeartbeatReceived = () => heartbeat.TrySetResult();

        // Waiting for the heartbeat before disconnecting shows the server pushed something, not
        // only that the handshake finished.
        await client.ConnectAsync("trader01");
        await heartbeat.Task.WaitAsync(StandIn.Timeout);
        await client.DisconnectAsync();
        await closed.Task.WaitAsync(StandIn.Timeout);

        Assert.False(client.IsConnected);
        // Exactly two statuses are expected, so any extra status, such as a repeated Connected,
        // fails this comparison.
        Assert.Equal([ConnectionStatus.Connected, ConnectionStatus.Disconnected], statuses);
    }

    [Fact]
    public async Task RestSubscriptionsComeFromTheConfiguredServer()
    {
        using var server = await StandIn.StartAsync("SignalServer");

        // No ConnectAsync here: the overload taking a user name returns the subscriptions
        // directly, unlike the parameterless overload used further down.
        var subscriptions = await ClientOf(server.Address).GetSubscriptionsAsync("trader02");

        // trader02 is expected to hold one subscription, to strategy 2.
        Assert.Equal(2, Assert.Single(subscriptions).StrategyId);
    }

    [Fact]
    public async Task NoServerListeningThrowsServerNoResponse()
    {
        // FreePort hands back a port it has just released, so no server is started on it here.
        var address = $"http://127.0.0.1:{StandIn.FreePort()}";

        var error = await Assert.ThrowsAsync<ServerNoResponseException>(() => ClientOf(address).GetSubscriptionsAsync("trader01"));

        // The exception carries the configured base address exactly as given.
        Assert.Equal(address, error.Address);
    }

    [Fact]
    public async Task CheckVersionAnswersThroughVersionReceived()
    {
        using var server = await StandIn.StartAsync("SignalServer");
        var client = await ConnectedClientAsync(server);
        var answer = new TaskCompletionSource<(bool, string)>();
        // The answer arrives through VersionReceived, not as the result of CheckVersionAsync.
        client.VersionReceived = (isValid, message) => answer.TrySetResult((isValid, message));

        await client.CheckVersionAsync(new Version(1, 1, 9, 7));

        var (valid, text) = await answer.Task.WaitAsync(StandIn.Timeout);
        await client.DisconnectAsync();
        Assert.False(valid);
        Assert.StartsWith("Version 1.1.9 ", text);
    }

    [Fact]
    public async Task SubscriptionsArriveWithTheirStrategies()
    {
        using var server = await StandIn.StartAsync("SignalServer");
        var client = await ConnectedClientAsync(server);
        var received = new TaskCompletionSource<(IEnumerable<Subscription>, IEnumerable<Strategy>)>();
        client.SubscriptionsReceived = (subscriptions, strategies) => received.TrySetResult((subscriptions, strategies));

        // The parameterless overload answers through SubscriptionsReceived, with the subscriptions
        // and their strategies as two lists.
        await client.GetSubscriptionsAsync();

        var (subscriptions, strategies) = await received.Task.WaitAsync(StandIn.Timeout);
        await client.DisconnectAsync();
        // Order matters: subscriptions to strategies 1 and 2 are expected, with the strategy names
        // in that same order.
        Assert.Equal([1, 2], subscriptions.Select(s => s.StrategyId));
        Assert.Equal(["TXF_Trend", "MXF_Swing"], strategies.Select(s => s.Name));
    }

    [Fact]
    public async Task TransactionsArriveForTheStrategy()
    {
        using var server = await StandIn.StartAsync("SignalServer");
        var client = await ConnectedClientAsync(server);
        var received = new TaskCompletionSource<(int, IEnumerable<Transaction>)>();
        client.TransactionsReceived = (id, transactions) => received.TrySetResult((id, transactions));
        // Published before asking, so the fresh server holds exactly one transaction for strategy
        // 1.
        await PublishAsync(server, "B", 2, 23000m);

        await client.GetTransactionsAsync(1);

        var (strategyId, transactions) = await received.Task.WaitAsync(StandIn.Timeout);
        await client.DisconnectAsync();
        Assert.Equal(1, strategyId);
        // Single() also fails if the server reports anything beyond the one published signal.
        Assert.Equal(("TXFL6", 2, "B", 23000m), transactions.Select(t => (t.Symbol, t.Qty, t.Bs, t.Price)).Single());
    }

    [Fact]
    public async Task PositionDetailsFollowThePublishedSignals()
    {
        using var server = await StandIn.StartAsync("SignalServer");
        var client = await ConnectedClientAsync(server);
        var received = new TaskCompletionSource<IEnumerable<PositionDetail>>();
        client.PositionDetailsReceived = (_, details) => received.TrySetResult(details);
        // Two buys for strategy 1: 2 at 100, then 1 at 103.
        await PublishAsync(server, "B", 2, 100m);
        await PublishAsync(server, "B", 1, 103m);

        await client.GetPositionDetailsAsync(1);

        var details = await received.Task.WaitAsync(StandIn.Timeout);
        await client.DisconnectAsync();
        var detail = Assert.Single(details);
        // The expected values fit 3 = 2 + 1, 101 = (2 × 100 + 1 × 103) / 3, and 6 = 3 × (103 −
        // 101).
        Assert.Equal(("TXFL6", 3, 101m, 6m), (detail.Symbol, detail.Qty, detail.AveragePrice, detail.Pnl));
    }

    [Fact]
    public async Task PositionChangeLogsAreLinked()
    {
        using var server = await StandIn.StartAsync("SignalServer");
        var client = await ConnectedClientAsync(server);
        var logs = new List<PositionChangeLog>();
        var second = new TaskCompletionSource();
        // Collects logs until the second one arrives; one log is expected for each published
        // signal.
        client.PositionChangeLogReceived = (_, log) =>
        {
            logs.Add(log);
            if (logs.Count == 2) second.TrySetResult();
        };
        // Buying 2 and then selling 3 moves the position from 0 to 2, and then to 2 − 3 = −1.
        await PublishAsync(server, "B", 2, 100m);
        await PublishAsync(server, "S", 3, 99m);

        await client.GetPositionChangeLogAsync(1);

        await second.Task.WaitAsync(StandIn.Timeout);
        await client.DisconnectAsync();
        // The second log points back to the first through PreviousLogId.
        Assert.Equal(logs[0].Id, logs[1].PreviousLogId);
        Assert.Equal((2, -1), (logs[1].PreviousPosition, logs[1].CurrentPosition));
    }

    [Fact]
    public async Task PublishedSignalReachesTheSubscriber()
    {
        using var server = await StandIn.StartAsync("SignalServer");
        var client = await ConnectedClientAsync(server);
        var received = new TaskCompletionSource<OrderSignal>();
        // Set before publishing, so the pushed signal cannot arrive unobserved.
        client.OrderSignalReceived = signal => received.TrySetResult(signal);

        await PublishAsync(server, "S", 1, 23010m);

        var signal = await received.Task.WaitAsync(StandIn.Timeout);
        await client.DisconnectAsync();
        // The pushed signal is expected to carry the posted fields unchanged.
        Assert.Equal((1, "TXFL6", 1, "S", 23010m), (signal.StrategyId, signal.Symbol, signal.Qty, signal.Bs, signal.Price));
    }
}
