namespace SeldeVia.SignalTrader.Core.ValueObjects;

/// <summary>
/// The user id and password of a brokerage sign-in.
/// </summary>
public sealed record UserCredentials(string UserId, string Password)
{
    public static UserCredentials Empty() => new(string.Empty, string.Empty);
}
