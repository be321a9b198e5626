/*
 * Order types, each with a one-letter code: L for limit, M for market.
 */
namespace SeldeVia.Sinopac.Api.Sor.Models;

public enum SorOrderType
{
    Limit,
    Market
}

public static class SorOrderTypeExtensions
{
    public static string Abbreviation(this SorOrderType type) => type == SorOrderType.Limit ? "L" : "M";
}
