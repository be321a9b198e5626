using System.Diagnostics;

namespace SeldeVia.Sinopac.Api.Sor.Models;

/// <summary>
/// Sends order requests no faster than the sign-in's flow control allows: at most ORate requests in
/// any ORateMS milliseconds; 0 means no limit.
/// </summary>
public sealed class SorFlowControlHandler
{
    /// <summary>
    /// The message code of order requests.
    /// </summary>
    public const uint OrderMessageCode = 0x81;

    private readonly Queue<long> _sentAt = new();
    private CSorClient _client;
    private uint _rate;
    private uint _milliseconds;

    public SorFlowControlHandler(CSorClient client)
    {
        _client = client;
    }

    public void SetFlowControl(uint rate, uint milliseconds)
    {
        lock (_sentAt)
        {
            _rate = rate;
            _milliseconds = milliseconds;
            _sentAt.Clear();
        }
    }

    public bool SendRequests(string requests)
    {
        lock (_sentAt)
        {
            if (_rate > 0 && _milliseconds > 0)
            {
                while (_sentAt.Count >= _rate)
                {
                    var wait = _milliseconds - Stopwatch.GetElapsedTime(_sentAt.Peek()).TotalMilliseconds;
                    if (wait > 0)
                        Thread.Sleep(TimeSpan.FromMilliseconds(wait));
                    else
                        _sentAt.Dequeue();
                }
                _sentAt.Enqueue(Stopwatch.GetTimestamp());
            }
        }
        return SorClient.SendSorRequest(ref _client, OrderMessageCode, requests, (uint)requests.Length);
    }
}
