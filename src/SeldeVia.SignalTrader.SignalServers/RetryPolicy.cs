/*
 * Delay schedule for the hub connection's automatic reconnect, which never gives up.
 */
using Microsoft.AspNetCore.SignalR.Client;

namespace SeldeVia.SignalTrader.SignalServers;

public sealed class RetryPolicy : IRetryPolicy
{
    public TimeSpan? NextRetryDelay(RetryContext retryContext)
    {
        // Integer division puts attempts into bands of 50: counts 0–49 wait 5 s, 50–249 wait 30 s
        // (e.g. 120/50 = 2), and 250 or more wait 1 minute. Null is never returned, so
        // reconnecting never stops.
        var diff = retryContext.PreviousRetryCount / 50;
        return diff switch
        {
            < 1 => TimeSpan.FromSeconds(5),
            < 5 => TimeSpan.FromSeconds(30),
            _ => TimeSpan.FromMinutes(1)
        };
    }
}
