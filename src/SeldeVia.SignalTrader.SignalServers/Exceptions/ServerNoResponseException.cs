/*
 * Exception raised when an HTTP request to the signal server gets no response.
 */
namespace SeldeVia.SignalTrader.SignalServers.Exceptions;

public sealed class ServerNoResponseException(string address) : Exception(string.Concat("Server ", address, " no response."))
{
    public string Address { get; private set; } = address;
}
