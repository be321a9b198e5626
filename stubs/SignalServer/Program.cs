// Stand-in for the signal server, which can't be had here. It loads strategies, subscriptions and the
// minimum client version from signal-server.json beside it, keeps the signals published to it in memory,
// and answers the SignalServerClient over REST and over the SignalR hub at /ws.
// Start: dotnet run --project stubs/SignalServer -- --urls http://127.0.0.1:5080
using System.Text;
using Microsoft.AspNetCore.SignalR;
using SeldeVia.SignalTrader.SignalServers.Contracts;

// POST /signals sends each trade through SignalStore.Publish, which under the one lock on
// _transactions records it, moves the position kept per strategy and symbol, and links a change
// log to that symbol's previous one. The signal then goes only to users whose subscription has not
// expired. The average price is weighted when adding to a side (10 at 100 plus a buy of 10 at 110
// gives 20 at 105), set to the fill price on opening or flipping, kept when reducing, and 0 when
// flat. Heartbeat pushes a rising count to all clients every two seconds.
var builder = WebApplication.CreateBuilder(args);
builder.Services.AddSignalR();
builder.Services.AddSingleton<IUserIdProvider, QueryUserIdProvider>();
builder.Services.AddSingleton(SignalStore.Load(Path.Combine(AppContext.BaseDirectory, "signal-server.json")));
builder.Services.AddHostedService<Heartbeat>();

var app = builder.Build();
app.MapHub<SignalHub>("/ws");
app.MapGet("/subscriptions", (string userId, SignalStore store) =>
    store.SubscriptionsOf(userId).Select(s => new SubscriptionResponse(s.UserId, s.StrategyId, s.ExpiredAt)));
app.MapPost("/signals", async (SignalRequest request, SignalStore store, IHubContext<SignalHub> hub) =>
{
    var signal = store.Publish(request);
    await hub.Clients.Users(store.SubscribersOf(signal.StrategyId)).SendAsync("OrderSignalReceived", signal);
    Console.WriteLine($"Published {signal}");
    return Results.Ok(signal);
});
app.Run();

public sealed record SignalRequest(int StrategyId, string Symbol, int Qty, string Bs, decimal Price);

public sealed class SignalData
{
    public string MinimumClientVersion { get; set; } = "0.0.0";
    public List<Strategy> Strategies { get; set; } = new();
    public List<Subscription> Subscriptions { get; set; } = new();
}

public sealed class SignalStore(SignalData data)
{
    private readonly List<Transaction> _transactions = new();
    private readonly Dictionary<(int StrategyId, string Symbol), (int Qty, decimal AveragePrice, decimal LastPrice, DateTime Datetime)> _positions = new();
    private readonly List<PositionChangeLog> _changeLogs = new();

    public static SignalStore Load(string path) =>
        new(System.Text.Json.JsonSerializer.Deserialize<SignalData>(File.ReadAllText(path))!);

    public IEnumerable<Subscription> SubscriptionsOf(string userId) =>
        data.Subscriptions.Where(s => s.UserId == userId).ToList();

    public IEnumerable<Strategy> StrategiesOf(string userId) =>
        data.Strategies.Where(strategy => SubscriptionsOf(userId).Any(s => s.StrategyId == strategy.Id)).ToList();

    public IEnumerable<string> SubscribersOf(int strategyId) =>
        data.Subscriptions.Where(s => s.StrategyId == strategyId && s.ExpiredAt > DateTime.Now).Select(s => s.UserId).ToList();

    public (bool IsValid, string Message) CheckVersion(string version)
    {
        var minimum = Version.Parse(data.MinimumClientVersion);
        return Version.Parse(version) >= minimum
            ? (true, $"Version {version} is supported.")
            : (false, $"Version {version} is older than {minimum}; please update.");
    }

    public IEnumerable<Transaction> TransactionsOf(int strategyId, bool todayOnly)
    {
        lock (_transactions)
            return _transactions.Where(t => t.StrategyId == strategyId && (!todayOnly || t.Datetime.Date == DateTime.Today)).ToList();
    }

    public IEnumerable<PositionDetail> PositionsOf(int strategyId)
    {
        lock (_transactions)
            return _positions.Where(p => p.Key.StrategyId == strategyId && p.Value.Qty != 0)
                .Select(p => new PositionDetail(p.Key.Symbol, p.Value.Qty, p.Value.AveragePrice, p.Value.LastPrice,
                    (p.Value.LastPrice - p.Value.AveragePrice) * p.Value.Qty, p.Value.Datetime))
                .ToList();
    }

    public IEnumerable<PositionChangeLog> ChangeLogsOf(int strategyId)
    {
        lock (_transactions)
            return _changeLogs.Where(l => l.StrategyId == strategyId).ToList();
    }

    /// <summary>Records the trade, moves the strategy's position and appends its change log.</summary>
    public OrderSignal Publish(SignalRequest request)
    {
        var now = DateTime.Now;
        lock (_transactions)
        {
            _transactions.Add(new Transaction(request.StrategyId, request.Symbol, request.Qty, request.Bs, request.Price, now));

            var key = (request.StrategyId, request.Symbol);
            var (qty, average, _, _) = _positions.GetValueOrDefault(key);
            var delta = request.Bs == "S" ? -request.Qty : request.Qty;
            var current = qty + delta;
            var newAverage = current == 0 ? 0
                : qty == 0 || Math.Sign(current) != Math.Sign(qty) ? request.Price
                : Math.Sign(delta) == Math.Sign(qty) ? (Math.Abs(qty) * average + Math.Abs(delta) * request.Price) / Math.Abs(current)
                : average;
            _positions[key] = (current, newAverage, request.Price, now);

            var previousLog = _changeLogs.LastOrDefault(l => l.StrategyId == request.StrategyId && l.Symbol == request.Symbol);
            _changeLogs.Add(new PositionChangeLog(Guid.NewGuid(), previousLog?.Id ?? Guid.Empty, request.StrategyId,
                request.Symbol, qty, current, request.Price, now));
        }
        return new OrderSignal(request.StrategyId, request.Symbol, request.Qty, request.Bs, request.Price, now);
    }
}

/// <summary>Names the caller by the userId query value, base64url-encoded by the client.</summary>
public sealed class QueryUserIdProvider : IUserIdProvider
{
    public string? GetUserId(HubConnectionContext connection)
    {
        var value = connection.GetHttpContext()?.Request.Query["userId"].ToString();
        if (string.IsNullOrEmpty(value))
            return null;
        var base64 = value.Replace('-', '+').Replace('_', '/');
        return Encoding.UTF8.GetString(Convert.FromBase64String(base64.PadRight(base64.Length + (4 - base64.Length % 4) % 4, '=')));
    }
}

public sealed class SignalHub(SignalStore store) : Hub
{
    private string UserId => Context.UserIdentifier ?? string.Empty;

    public Task GetSubscriptions() =>
        Clients.Caller.SendAsync("SubscriptionsReceived", store.SubscriptionsOf(UserId), store.StrategiesOf(UserId));

    public Task GetTransactions(int strategyId, bool todayOnly) =>
        Clients.Caller.SendAsync("TransactionsReceived", strategyId, store.TransactionsOf(strategyId, todayOnly));

    public Task GetPositionDetails(int strategyId) =>
        Clients.Caller.SendAsync("PositionDetailsReceived", strategyId, store.PositionsOf(strategyId));

    public async Task GetPositionChangeLog(int strategyId)
    {
        foreach (var log in store.ChangeLogsOf(strategyId))
            await Clients.Caller.SendAsync("PositionChangeLogReceived", strategyId, log);
    }

    public Task CheckVersion(string version)
    {
        var (isValid, message) = store.CheckVersion(version);
        return Clients.Caller.SendAsync("CheckVersionReceived", isValid, message);
    }
}

public sealed class Heartbeat(IHubContext<SignalHub> hub) : BackgroundService
{
    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        using var timer = new PeriodicTimer(TimeSpan.FromSeconds(2));
        for (var beat = 1; await timer.WaitForNextTickAsync(stoppingToken); beat++)
            await hub.Clients.All.SendAsync("Heartbeat", beat, stoppingToken);
    }
}
