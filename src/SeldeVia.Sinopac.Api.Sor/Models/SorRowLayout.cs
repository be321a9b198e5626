namespace SeldeVia.Sinopac.Api.Sor.Models;

/// <summary>
/// The field layout of the rows of an order or report table, as the sign-in result gives it.
/// </summary>
public abstract class SorRowLayout
{
    protected SorRowLayout(string name, IReadOnlyList<string> fieldNames)
    {
        Name = name;
        FieldNames = fieldNames;
    }

    public string Name { get; }
    public IReadOnlyList<string> FieldNames { get; }

    /// <summary>
    /// The original SOR record id of a row, null when the row has none.
    /// </summary>
    public string? GetOrgSorRID(string[] row)
    {
        var index = FieldNames.ToList().IndexOf("OrgSorRID");
        return index >= 0 && index < row.Length && row[index].Length > 0 ? row[index] : null;
    }
}
