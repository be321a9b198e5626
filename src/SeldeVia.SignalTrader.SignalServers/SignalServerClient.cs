/*
 * Talks to a signal server over two channels that share one base address: a SignalR hub connection
 * and a RestSharp HTTP client. ConnectAsync must run first. The strategy-id and parameterless
 * Get...Async methods only send a hub request, and the replies arrive later as server pushes that
 * the private Handle... methods forward to the public Action fields. SignalR lifecycle events
 * become ConnectionStatus values on ConnectionStatusChanged. The REST path runs through
 * CreateRequest and SendRequestAsync, which deserialize JSON with Newtonsoft and turn failed or
 * empty responses into null or an exception.
 */
using System.Threading.Tasks;
using Serilog;
using Microsoft.AspNetCore.SignalR.Client;
using RestSharp;
using SeldeVia.SignalTrader.SignalServers.Contracts;
using SeldeVia.SignalTrader.SignalServers.Exceptions;
using Microsoft.Extensions.Configuration;
using Serilog.Core;
using System.Text;

namespace SeldeVia.SignalTrader.SignalServers;

public sealed class SignalServerClient
{
    /// <summary>
    /// Fallback used only when the SignalServer:BaseAddress configuration key is absent.
    /// </summary>
    public const string BaseAddress = "http://203.0.113.10";
    private readonly IConfiguration _configuration;
    private readonly string _baseAddress;
    private readonly RestClient _restClient;
    /// <summary>
    /// Null before the first connect and after DisconnectAsync. ConnectAsync replaces it with a new
    /// instance rather than reusing a stopped one.
    /// </summary>
    private HubConnection? _connection;

    /// <summary>
    /// Public delegate fields: assigning with = replaces any earlier subscriber, and each one is
    /// invoked only when non-null.
    /// </summary>
    public Action<ConnectionStatus>? ConnectionStatusChanged;
    public Action? HeartbeatReceived;
    
    public Action<int, IEnumerable<Contracts.Transaction>>? TransactionsReceived;
    public Action<int, IEnumerable<PositionDetail>>? PositionDetailsReceived;
    public Action<IEnumerable<Subscription>, IEnumerable<Strategy>>? SubscriptionsReceived;
    public Action<OrderSignal>? OrderSignalReceived;
    public Action<int, PositionChangeLog>? PositionChangeLogReceived;
    public Action<bool, string>? VersionReceived;

    /// <summary>
    /// False while the connection is null, and in every state other than Connected, including
    /// Reconnecting.
    /// </summary>
    public bool IsConnected => _connection is {State: HubConnectionState.Connected};

    /// <summary>
    /// Holds DateTime.MaxValue until the first Heartbeat push. After that it holds the local time
    /// of the latest heartbeat.
    /// </summary>
    private DateTime _lastServerPingTime = DateTime.MaxValue;

    public SignalServerClient(IConfiguration configuration)
    {
        _configuration = configuration;
        _baseAddress = configuration["SignalServer:BaseAddress"] ?? BaseAddress;
        _restClient = new RestClient(_baseAddress);
    }
    
    public async Task ConnectAsync(string userId)
    {
        ArgumentNullException.ThrowIfNull(userId);

        // A live connection is kept as is, so calling this twice is harmless and the second call
        // ignores its userId.
        if (IsConnected)
        {
            return;
        }

        // A connection that exists but is not connected (closed, connecting or reconnecting) is
        // disposed so a fresh one can be built for the given userId.
        if (_connection is not null)
        {
            await _connection.DisposeAsync();
            _connection = null;
        }

        // The connection is always null here, so this line always builds a new one.
        _connection ??= BuildConnection(userId, _configuration);

        // Lifecycle handlers and hub message handlers are registered before StartAsync, so pushes
        // that arrive right after the start are not lost.
        _connection.Closed += SignalRConnectionClosed;
        _connection.Reconnecting += SignalRConnectionReconnecting;
        _connection.Reconnected += SignalRConnectionReconnected;
        _connection.On<int>("Heartbeat", HandleHeartbeat);
        _connection.On<IEnumerable<Subscription>, IEnumerable<Contracts.Strategy>>(
            "SubscriptionsReceived", HandleSubscriptionsReceived);
        _connection.On<int, IEnumerable<Contracts.PositionDetail>>(
            "PositionDetailsReceived", HandlePositionDetailsReceived);
        _connection.On<int, IEnumerable<Contracts.Transaction>>(
            "TransactionsReceived", HandleTransactionsReceived);
        _connection.On<Contracts.OrderSignal>(
            "OrderSignalReceived", HandleOrderSignalReceived);
        _connection.On<int, Contracts.PositionChangeLog>(
            "PositionChangeLogReceived", HandlePositionChangeLogReceived);
        _connection.On<bool, string>(
            "CheckVersionReceived", HandleVersionReceived);

        try
        {
            // If StartAsync throws, the exception propagates and neither the Connected status nor
            // the log line is produced.
            await _connection.StartAsync();
            ConnectionStatusChanged?.Invoke(ConnectionStatus.Connected);
        }
        catch (Exception)
        {
            throw;
        }

        Log.Information("SignalServerClient Connected.");
    }

    public async Task DisconnectAsync()
    {
        // Calling this without a connection, or a second time, does nothing.
        if (_connection is null)
        {
            return;
        }

        try
        {
            await _connection.StopAsync();
            await  _connection.DisposeAsync();

            // The field is cleared only after stop and dispose both succeed. If either throws, the
            // field keeps the old instance, which the next ConnectAsync disposes.
            _connection = null;
        }
        catch (Exception)
        {
            throw;
        }
    }
    
    /// <summary>
    /// 取得指定使用者的訂閱策略。
    /// </summary>
    public async Task<IEnumerable<Contracts.SubscriptionResponse>> GetSubscriptionsAsync(
        string userId, CancellationToken cancellationToken = default)
    {
        // The userId is escaped into the query string. ServerNoResponseException and
        // deserialization errors propagate to the caller.
        var result = await SendRequestAsync<IEnumerable<Contracts.SubscriptionResponse>>(
            CreateRequest($"/subscriptions?userId={Uri.EscapeDataString(userId)}"), cancellationToken);
        
        // A failed status or an empty body yields null from SendRequestAsync, which becomes an
        // empty list here.
        return result ?? new List<Contracts.SubscriptionResponse>();
    }
    
    public async Task CheckVersionAsync(Version version, CancellationToken cancellationToken = default)
    {
        if (_connection is null)
            return;

        // Only three version parts are sent: new Version(1, 4, 2, 7) sends "1.4.2". The verdict
        // arrives later through HandleVersionReceived. Any exception from the call is discarded,
        // so the caller sees no failure.
        try
        {
            // 方法名需與 SignalR Hub 內對應的方法名稱一致  
            await _connection.InvokeAsync(
                "CheckVersion",
                $"{version.Major}.{version.Minor}.{version.Build}",
                cancellationToken);
        }
        catch (Exception) { }
    }

    /// <summary>
    /// Hub counterpart of the REST overload above. The reply comes back as a SubscriptionsReceived
    /// push, not as a return value.
    /// </summary>
    public async Task GetSubscriptionsAsync()
    {
        if (_connection is null)
            return;

        await _connection.InvokeAsync("GetSubscriptions");
    }
    
    public async Task GetTransactionsAsync(int strategyId)
    {
        if (_connection is null)
            return;

        // Replies arrive through HandleTransactionsReceived, tagged with the same strategyId.
        await _connection.InvokeAsync("GetTransactions", strategyId, false);
    }
    
    public async Task GetPositionDetailsAsync(int strategyId)
    {
        if (_connection is null)
            return;

        await _connection.InvokeAsync("GetPositionDetails", strategyId);
    }
    
    public async Task GetPositionChangeLogAsync(int strategyId)
    {
        if (_connection is null)
            return;

        await _connection.InvokeAsync("GetPositionChangeLog", strategyId);
    }

    private HubConnection BuildConnection(string userId, IConfiguration configuration)
    {
        // The userId goes into the query as Base64Url, so "ab?" is sent as "YWI_" and "a" as "YQ".
        return new HubConnectionBuilder()
            .WithAutomaticReconnect(new RetryPolicy())
            .WithUrl($"{_baseAddress}/ws?userId={userId.ToBase64Url()}")
            .ConfigureLogging(logging => logging.AddSerilog(CreateSignalRLogger(configuration), dispose: true))
            .Build();
    }

    /// <summary>
    /// Each new connection gets its own Serilog logger built from the same configuration. Because
    /// dispose is true, the hub's logging factory disposes it.
    /// </summary>
    private static Logger CreateSignalRLogger(IConfiguration configuration) =>
        new LoggerConfiguration()
            .ReadFrom.Configuration(configuration)
            .Enrich.FromLogContext()
            .CreateLogger();

    //ServerEvent
    private void HandleHeartbeat(int message)
    {
        // The int payload is ignored. Only the arrival time is recorded.
        _lastServerPingTime = DateTime.Now;
        HeartbeatReceived?.Invoke();
    }

    private void HandleVersionReceived(bool isValid, string message)
    {
        VersionReceived?.Invoke(isValid, message);
    }
    
    private void HandleSubscriptionsReceived(
        IEnumerable<Subscription> subscriptions, IEnumerable<Contracts.Strategy> strategies)
    {
        // Subscribers run before logging. If a subscriber throws, the log line is skipped.
        SubscriptionsReceived?.Invoke(subscriptions, strategies);
        Log.Information("SubscriptionsReceived.");
    }
    
    private void HandleTransactionsReceived(int strategyId, IEnumerable<Contracts.Transaction> transactions)
    {
        TransactionsReceived?.Invoke(strategyId, transactions);
        // Count() enumerates the sequence a second time after the subscriber has seen it.
        Log.Information($"TransactionsReceived. StrategyId={strategyId}, Transactions={transactions.Count()}");
    }

    private void HandlePositionDetailsReceived(int strategyId, IEnumerable<Contracts.PositionDetail> positionDetails)
    {
        PositionDetailsReceived?.Invoke(strategyId, positionDetails);
        Log.Information($"PositionDetailsReceived. StrategyId={strategyId}, PositionDetails={positionDetails.Count()}");
    }
    
    private void HandleOrderSignalReceived(Contracts.OrderSignal signal)
    {
        OrderSignalReceived?.Invoke(signal);
        Log.Information($"OrderSignalReceived. OrderSignal={signal}");
    }
    
    private void HandlePositionChangeLogReceived(int strategyId, PositionChangeLog log)
    {
        PositionChangeLogReceived?.Invoke(strategyId, log);
        Log.Information($"PositionChangeLogReceived. StrategyId={strategyId}, ChangeLog={log}");
    }
    
    //SignalREvent
    private Task SignalRConnectionReconnected(string? arg)
    {
        // SignalR passes the new connection id as arg, which may be null.
        ConnectionStatusChanged?.Invoke(ConnectionStatus.Reconnected);
        Log.Information("Reconnected to server. " + arg);
        return Task.CompletedTask;
    }

    private Task SignalRConnectionReconnecting(Exception? exception)
    {
        ConnectionStatusChanged?.Invoke(ConnectionStatus.Reconnecting);
        Log.Information("Reconnecting to server... " + exception?.Message);
        return Task.CompletedTask;
    }

    private Task SignalRConnectionClosed(Exception? exception)
    {
        // Raised when the connection closes for good, for example after StopAsync. Exception is
        // null when there is no error.
        ConnectionStatusChanged?.Invoke(ConnectionStatus.Disconnected);
        Log.Information("Disconnected from server. " + exception?.Message);
        return Task.CompletedTask;
    }

    //Request
    private RestRequest CreateRequest(
        string path, Method method = Method.Get, object? body = null) 
    {
        var request = new RestRequest(path, method);
        // A JSON body is attached only when one is given. GET requests normally pass none.
        if (body is not null)
        {
            request.AddJsonBody(body);
        }
        return request;
    }
        
    private async Task<TResponse?> SendRequestAsync<TResponse>(
        string path, Method method = Method.Get, object? body = null, bool tokenRequired = false
    )
    {
        // Builds the request and sends it with no cancellation token.
        return await SendRequestAsync<TResponse>(CreateRequest(path, method, body));
    }
        
    private async Task<TResponse?> SendRequestAsync<TResponse>(
        RestRequest request, CancellationToken cancellationToken = default)
    {
        try
        {
            Log.Information($"Request: {request.Method} {request.Resource}");

            var response = await _restClient.ExecuteAsync(request, cancellationToken);

            // RestSharp reports status 0 when no HTTP response was received at all. This throw is
            // caught below, logged a second time and rethrown.
            if (response.StatusCode == 0)
            {
                Log.Error($$"""Server did not respond to request: {{_baseAddress}}""");
                throw new ServerNoResponseException(_baseAddress);
            }
            
            Log.Information($"Response Status Code: {response.StatusCode}");
            
            // Non-success codes such as 404 and empty bodies both fall through to default, which
            // is null for reference types.
            if (response.IsSuccessStatusCode && response.Content is not null)
            {
                return Newtonsoft.Json.JsonConvert.DeserializeObject<TResponse>(response.Content);
            }

            Log.Error("Request failed or response content is null.");
            return default;
        }
        catch (Exception ex)
        {
            // Every exception, including ServerNoResponseException and JSON errors, is logged and
            // rethrown with its stack trace kept.
            Log.Error($"Error in StrategyCenterClient.SendRequestAsync(): {ex.Message}");
            throw;
        }
    }
}

static class Base64UrlExtensions
{
    /// <summary>
    /// Encodes the string's UTF-8 bytes, so non-ASCII user ids work too: "a" becomes "YQ==", which
    /// is trimmed to "YQ".
    /// </summary>
    internal static string ToBase64Url(this string input)
    {
        // ——Base64 → 編碼（包含 + / =）
        var bytes = Encoding.UTF8.GetBytes(input);
        var base64 = Convert.ToBase64String(bytes);
        
        // 標準 Base64 编码，可能包含 '+', '/' 和 '=' 这些不适合直接放到 URL 里的字符：
        // 在 URL 路径中，`+` 和 `/` 具有特殊含义（`+` 会被解码成空格，`/` 是路径分隔符）。
        // '=' 填充符也可能被解释为查询参数的分隔。
        // 把它们替换成 '-' 和 '_'，并去掉填充符，就能得到一个 URL 友好的字符串
        return base64.Replace("+", "-").Replace("/", "_").TrimEnd('=');
    }
}
