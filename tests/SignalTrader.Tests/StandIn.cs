/*
 * Launches a named server assembly as a child dotnet process bound to a loopback port, and gives
 * tests its address and printed lines. Dispose kills the process. StartAsync takes a port from
 * FreePort, starts the process, and probes that port with TCP connects until one succeeds.
 * EventuallyAsync polls a condition for results that arrive on other threads.
 */
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;

namespace SignalTrader.Tests;

/// <summary>Runs a stand-in server from the test output folder on a free loopback port.</summary>
public sealed class StandIn : IDisposable
{
    /// <summary>
    /// The one wait limit for test awaits and for EventuallyAsync.
    /// </summary>
    public static readonly TimeSpan Timeout = TimeSpan.FromSeconds(15);

    private readonly Process _process;

    private StandIn(Process process, string address, ConcurrentQueue<string> output)
    {
        _process = process;
        Address = address;
        Output = output;
    }

    public string Address { get; }

    /// <summary>The lines the stand-in printed so far.</summary>
    public ConcurrentQueue<string> Output { get; }

    public static async Task<StandIn> StartAsync(string name)
    {
        var port = FreePort();
        var process = Process.Start(new ProcessStartInfo("dotnet", $"{name}.dll --urls http://127.0.0.1:{port}")
        {
            WorkingDirectory = AppContext.BaseDirectory,
            RedirectStandardOutput = true,
        })!;
        var output = new ConcurrentQueue<string>();
        // Data is null when the output stream ends; that is queued as an empty line.
        process.OutputDataReceived += (_, e) => output.Enqueue(e.Data ?? string.Empty);
        process.BeginOutputReadLine();
        // Probes every 100 ms. Only the first 150 failures are caught, so after about 15 s the
        // next SocketException reaches the test.
        for (var tries = 0; ; tries++)
        {
            try
            {
                using var probe = new TcpClient();
                await probe.ConnectAsync(IPAddress.Loopback, port);
                return new StandIn(process, $"http://127.0.0.1:{port}", output);
            }
            catch (SocketException) when (tries < 150)
            {
                await Task.Delay(100);
            }
        }
    }

    /// <summary>
    /// Port 0 lets the system pick an unused port, which is released before returning so the caller
    /// can bind to it.
    /// </summary>
    public static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    /// <summary>Waits until the condition holds, or fails after <see cref="Timeout"/>.</summary>
    public static async Task EventuallyAsync(Func<bool> condition)
    {
        var deadline = DateTime.UtcNow + Timeout;
        while (!condition())
        {
            // The deadline is checked only after the condition fails, so a condition that holds at
            // the last check still passes.
            Assert.True(DateTime.UtcNow < deadline, "The condition did not hold in time.");
            await Task.Delay(50);
        }
    }

    public void Dispose()
    {
        // Kill(true) ends the whole process tree, so no child of the server keeps running after
        // the test.
        _process.Kill(true);
        _process.Dispose();
    }
}
