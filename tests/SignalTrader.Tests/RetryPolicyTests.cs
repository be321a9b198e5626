/*
 * Checks that RetryPolicy's reconnect delay steps up with the previous retry count: 49 retries
 * give 5 seconds, 50 give 30, and 250 give 60.
 */
using Microsoft.AspNetCore.SignalR.Client;
using SeldeVia.SignalTrader.SignalServers;

namespace SignalTrader.Tests;

public class RetryPolicyTests
{
    [Theory]
    [InlineData(49, 5)]
    [InlineData(50, 30)]
    [InlineData(250, 60)]
    public void DelayGrowsWithTheRetryCount(int previousRetries, int seconds)
    {
        var delay = new RetryPolicy().NextRetryDelay(new RetryContext { PreviousRetryCount = previousRetries });

        Assert.Equal(TimeSpan.FromSeconds(seconds), delay);
    }
}
