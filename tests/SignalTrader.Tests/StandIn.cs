using System.Diagnostics;
using System.Net;
using System.Net.Sockets;

namespace SignalTrader.Tests;

/// <summary>Runs a stand-in server from the test output folder on a free loopback port.</summary>
public sealed class StandIn : IDisposable
{
    public static readonly TimeSpan Timeout = TimeSpan.FromSeconds(15);

    private readonly Process _process;

    private StandIn(Process process, string address)
    {
        _process = process;
        Address = address;
    }

    public string Address { get; }

    public static async Task<StandIn> StartAsync(string name)
    {
        var port = FreePort();
        var process = Process.Start(new ProcessStartInfo("dotnet", $"{name}.dll --urls http://127.0.0.1:{port}")
        {
            WorkingDirectory = AppContext.BaseDirectory,
            RedirectStandardOutput = true,
        })!;
        process.OutputDataReceived += (_, _) => { };
        process.BeginOutputReadLine();
        for (var tries = 0; ; tries++)
        {
            try
            {
                using var probe = new TcpClient();
                await probe.ConnectAsync(IPAddress.Loopback, port);
                return new StandIn(process, $"http://127.0.0.1:{port}");
            }
            catch (SocketException) when (tries < 150)
            {
                await Task.Delay(100);
            }
        }
    }

    public static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    public void Dispose()
    {
        _process.Kill(true);
        _process.Dispose();
    }
}
