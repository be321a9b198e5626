namespace SeldeVia.SignalTrader.Core.Enums;

public enum TimeInForce
{
    /// <summary>Rest of day.</summary>
    Rod,
    /// <summary>Immediate or cancel.</summary>
    Ioc,
    /// <summary>Fill or kill.</summary>
    Fil
}
