namespace SeldeVia.Sinopac.Api.Sor.Models;

public enum SorPositionType
{
    /// <summary>Left to the broker: opens or closes as the position nets.</summary>
    Auto,
    Open,
    Close,
    DayTrade
}

public static class SorPositionTypeExtensions
{
    public static string Abbreviation(this SorPositionType positionType) => positionType switch
    {
        SorPositionType.Open => "O",
        SorPositionType.Close => "C",
        SorPositionType.DayTrade => "D",
        _ => string.Empty
    };
}
