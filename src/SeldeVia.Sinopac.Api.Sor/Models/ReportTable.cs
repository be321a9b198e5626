namespace SeldeVia.Sinopac.Api.Sor.Models;

/// <summary>
/// The layout of a report row (an acknowledgement or a deal of an order).
/// </summary>
public sealed class ReportTable : SorRowLayout
{
    public ReportTable(string name, IReadOnlyList<string> fieldNames) : base(name, fieldNames)
    {
    }
}
