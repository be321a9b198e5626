namespace SeldeVia.Sinopac.Api.Sor.Models;

/// <summary>
/// The native client's connection state.
/// </summary>
public enum SorClientState
{
    Disconnected,
    Connecting,
    Connected
}
