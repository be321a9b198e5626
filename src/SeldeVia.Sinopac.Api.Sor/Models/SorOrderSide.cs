/*
 * Order sides, each with a one-letter code: B for buy, S for sell.
 */
namespace SeldeVia.Sinopac.Api.Sor.Models;

public enum SorOrderSide
{
    Buy,
    Sell
}

public static class SorOrderSideExtensions
{
    public static string Abbreviation(this SorOrderSide side) => side == SorOrderSide.Buy ? "B" : "S";
}
