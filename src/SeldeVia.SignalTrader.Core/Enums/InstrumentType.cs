namespace SeldeVia.SignalTrader.Core.Enums;

public enum InstrumentType
{
    StockOption,
    FuturesContract
}
