namespace SeldeVia.SignalTrader.Core.ValueObjects;

/// <summary>
/// What a user of these libraries types in: the folder of the MultiCharts signal files, the LINE Notify
/// token and the user id on the signal server.
/// </summary>
public sealed record UserSetting(string SignalDirectory, string LineNotifyToken, string SignalServerUserId)
{
    public static UserSetting Empty() => new(string.Empty, string.Empty, string.Empty);
}
