namespace SeldeVia.SignalTrader.Core.Enums;

public enum TradeType
{
    Buy,
    Sell
}
