namespace SeldeVia.Sinopac.Api.Sor.Models;

/// <summary>
/// The currency of a domestic balance query; its name is sent.
/// </summary>
public enum DomesticCurrencyCode
{
    TWD,
    USD,
    CNY
}

/// <summary>
/// The currency of an overseas balance query; its name is sent.
/// </summary>
public enum OverseaCurrency
{
    USD,
    HKD,
    JPY,
    EUR,
    CNY
}
