namespace SeldeVia.SignalTrader.Core.Enums;

public enum OrderType
{
    Limit,
    Market
}
