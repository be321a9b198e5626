namespace SeldeVia.Sinopac.Api.Sor.Models;

public enum SorTimeInForce
{
    /// <summary>Rest of day.</summary>
    Rod,
    /// <summary>Immediate or cancel.</summary>
    Ioc,
    /// <summary>Fill or kill.</summary>
    Fok
}

public static class SorTimeInForceExtensions
{
    public static string Abbreviation(this SorTimeInForce timeInForce) => timeInForce switch
    {
        SorTimeInForce.Rod => "R",
        SorTimeInForce.Ioc => "I",
        _ => "F"
    };
}
