/*
 * Tests the infrastructure services: registration and file logging, the signal-file monitor and
 * watcher, the instrument and user repositories, and LINE notifications. Each test builds its own
 * service provider from AddInfrastructure with only LineNotify:BaseAddress configured. Signal
 * files go into a folder named per test instance, which Dispose deletes with its contents.
 */
using System.Collections.Concurrent;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using SeldeVia.SignalTrader.Core.Abstraction;
using SeldeVia.SignalTrader.Core.Enums;
using SeldeVia.SignalTrader.Core.ValueObjects;
using SeldeVia.SignalTrader.Infrastructure;
using SeldeVia.SignalTrader.Infrastructure.IO;
using SeldeVia.SignalTrader.Infrastructure.IO.Enums;
using SeldeVia.SignalTrader.Infrastructure.Notifications;

namespace SignalTrader.Tests;

public sealed class InfrastructureTests : IDisposable
{
    /// <summary>
    /// A new GUID per instance keeps tests from sharing or reading each other's signal files.
    /// </summary>
    private readonly string _signalDirectory = $"C:\\signals-{Guid.NewGuid():N}";

    private static ServiceProvider Provider(string lineNotifyAddress = "http://127.0.0.1:1") =>
        new ServiceCollection()
            .AddSingleton<IConfiguration>(new ConfigurationBuilder()
                .AddInMemoryCollection(new Dictionary<string, string?> { ["LineNotify:BaseAddress"] = lineNotifyAddress })
                .Build())
            .AddInfrastructure()
            .BuildServiceProvider();

    /// <summary>
    /// Each line gets CRLF and is appended after what the file holds, so a watcher sees them as new
    /// lines.
    /// </summary>
    private void Append(string file, params string[] lines) =>
        File.AppendAllText(Path.Combine(_signalDirectory, file), string.Concat(lines.Select(l => l + "\r\n")));

    public void Dispose()
    {
        // Not every test creates the folder, so it is checked before deleting.
        if (Directory.Exists(_signalDirectory))
            Directory.Delete(_signalDirectory, true);
    }

    [Fact]
    public async Task AddInfrastructureResolvesItsServicesAndLogsToFiles()
    {
        using var provider = Provider();
        using var scope = provider.CreateScope();
        Assert.NotNull(scope.ServiceProvider.GetRequiredService<IInstrumentRepository>());
        Assert.NotNull(scope.ServiceProvider.GetRequiredService<IUserCredentialsRepository>());
        Assert.NotNull(scope.ServiceProvider.GetRequiredService<IUserSettingRepository>());
        Assert.NotNull(provider.GetRequiredService<FileMonitorService>());
        Assert.NotNull(provider.GetRequiredService<NotificationService>());
        // A fresh mark lets the search find this run's lines among older ones in the day's log
        // files.
        var mark = Guid.NewGuid().ToString("N");

        Serilog.Log.Information("app " + mark);
        // The :l format writes the string without quotes, so the text matches the search below.
        provider.GetRequiredService<ILogger<InfrastructureTests>>().LogInformation("module {Mark:l}", mark);

        // The files sit under Documents, SignalTrader, Logs, each named by a prefix and today's
        // date as yyyyMMdd.
        var logs = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "SignalTrader", "Logs");
        string Read(string prefix)
        {
            // FileShare.ReadWrite lets the read succeed while the file is still open for writing
            // elsewhere.
            using var stream = new FileStream(Path.Combine(logs, $"{prefix}{DateTime.Now:yyyyMMdd}.txt"), FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            return new StreamReader(stream).ReadToEnd();
        }
        // Polled because the writes may land after the calls return; Serilog.Log lines must reach
        // log- and ILogger lines system_log-.
        await StandIn.EventuallyAsync(() => Read("log-").Contains($"app {mark}") && Read("system_log-").Contains($"module {mark}"));
    }

    [Fact]
    public async Task FileMonitorRaisesOnlyNewLinesAndReportsBadOnes()
    {
        using var provider = Provider();
        var monitor = provider.GetRequiredService<FileMonitorService>();
        Directory.CreateDirectory(_signalDirectory);
        // This line is in the file before monitoring starts and must not be raised.
        Append("TXF_Trend.txt", "2026/12/18 09:00:00,TXF,1,23000");
        var signals = new ConcurrentQueue<MultiChartsSignalRawData>();
        var errors = new ConcurrentQueue<Exception>();

        monitor.StartMonitoring(_signalDirectory, (_, e) => signals.Enqueue(e.Data), (_, e) => errors.Enqueue(e.Exception));
        try
        {
            // One good signal and one line that does not parse; the wait ends once the bad line is
            // reported.
            Append("TXF_Trend.txt", "2026/12/18 09:05:00,TXF,-1,23010.5", "not a signal");
            await StandIn.EventuallyAsync(() => !errors.IsEmpty);
        }
        finally
        {
            monitor.StopMonitoring();
        }

        var signal = Assert.Single(signals);
        // The strategy name is the file name without extension; the line's fields are date and
        // time, symbol, position and price.
        Assert.Equal(("TXF_Trend", new DateTime(2026, 12, 18, 9, 5, 0), "TXF", -1, 23010.5m),
            (signal.StrategyName, signal.DateTime, signal.Symbol, signal.Position, signal.Price));
        // The bad line reaches the error callback as a FormatException and never the signal
        // callback.
        Assert.IsType<FormatException>(Assert.Single(errors));
    }

    [Fact]
    public async Task EventWatcherRememberingTheLastLineSkipsPresentLinesAndRaisesEachNewLineOnce()
    {
        var signals = new ConcurrentQueue<MultiChartsSignalRawData>();
        using var watcher = new FileWatcherBuilder<MultiChartsSignalRawData>()
            .BasedOn(FileWatcherTriggerMode.Event)
            .WatchingTo(_signalDirectory)
            .WithFilter("*.txt")
            .HasBehaviors(FileWatcherBehavior.RememberLastLine)
            .ParseAs(parser => parser.WithMapper(new SignalRawDataMapper()))
            .NotifyTo((_, e) => signals.Enqueue(e.Data))
            .Build();
        // Written before Start, so RememberLastLine treats it as already seen.
        Append("MXF_Swing.txt", "2026/12/18 09:00:00,MXF,1,23000");
        watcher.Start();

        Append("MXF_Swing.txt", "2026/12/18 09:01:00,MXF,2,23001", "2026/12/18 09:02:00,MXF,0,23002");

        await StandIn.EventuallyAsync(() => signals.Count >= 2);
        // A little more time lets a duplicate raise show up in the check below.
        await Task.Delay(300);
        // Positions 2 then 0, once each, and nothing for the line present before Start.
        Assert.Equal([2, 0], signals.Select(s => s.Position));
    }

    [Fact]
    public void BuilderRefusesABadPathAndAMissingParser()
    {
        var builder = new FileWatcherBuilder<MultiChartsSignalRawData>();

        // "/tmp/signals" is refused at WatchingTo with this message, while a valid folder passes
        // WatchingTo and Build fails because no parser was given.
        Assert.Equal("Invalid format path.", Assert.Throws<InvalidOperationException>(() => builder.WatchingTo("/tmp/signals")).Message);
        Assert.Throws<InvalidOperationException>(() => builder.WatchingTo(_signalDirectory).Build());
    }

    [Fact]
    public async Task InstrumentsComeFromTheShippedCsvSplitIntoOptionsAndFutures()
    {
        using var provider = Provider();
        using var scope = provider.CreateScope();

        var instruments = await scope.ServiceProvider.GetRequiredService<IInstrumentRepository>().GetInstrumentsAsync();

        // Options and futures come from the same CSV and are told apart by Type.
        Assert.Contains(instruments, i => (i.Symbol, i.Exchange, i.Type) == ("TXO", "TAIFEX", InstrumentType.StockOption));
        Assert.Contains(instruments, i => (i.Symbol, i.Type) == ("TXF", InstrumentType.FuturesContract));
    }

    [Fact]
    public void RepositoriesGiveEmptyThenWhatWasSaved()
    {
        // Both files are removed from isolated storage first so that Get starts from nothing, as
        // the Empty() checks expect.
        var store = FileHelper.GetIsolatedStorageFile();
        foreach (var file in new[] { "user-settings.txt", "credentials.txt" })
            if (store.FileExists(file)) store.DeleteFile(file);
        using var provider = Provider();
        using var scope = provider.CreateScope();
        var settings = scope.ServiceProvider.GetRequiredService<IUserSettingRepository>();
        var credentials = scope.ServiceProvider.GetRequiredService<IUserCredentialsRepository>();
        Assert.Equal(UserSetting.Empty(), settings.Get());
        Assert.Equal(UserCredentials.Empty(), credentials.Get());

        settings.Save(new UserSetting(_signalDirectory, "demo-token", "trader01"));
        credentials.Save(new UserCredentials("A123456789", "secret"));

        Assert.Equal(new UserSetting(_signalDirectory, "demo-token", "trader01"), settings.Get());
        Assert.Equal(new UserCredentials("A123456789", "secret"), credentials.Get());
        using var reader = new StreamReader(store.OpenFile("credentials.txt", FileMode.Open));
        // The stored credentials must not hold the password as plain text.
        Assert.DoesNotContain("secret", reader.ReadToEnd());
    }

    [Fact]
    public async Task NotificationReachesLineNotifyAndAnEmptyTokenSendsNothing()
    {
        // Starts the LineNotify project and uses the address it listens on as the base address.
        using var lineNotify = await StandIn.StartAsync("LineNotify");
        using var provider = Provider(lineNotify.Address);
        var notifications = provider.GetRequiredService<NotificationService>();

        // An empty token must send no request; the single "Request starting" line checked below
        // shows that.
        await notifications.SendAsync(new LineNotification("", "never sent"));
        await notifications.SendAsync(new LineNotification("demo-token", "TXF_Trend: buy 1 TXF"));

        await StandIn.EventuallyAsync(() => lineNotify.Output.Contains("LINE Notify [demo-token]: TXF_Trend: buy 1 TXF"));
        // A short wait lets any second request reach the output before it is counted.
        await Task.Delay(200);
        Assert.Single(lineNotify.Output, line => line.Contains("Request starting"));
    }
}
