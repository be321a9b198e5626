namespace SeldeVia.Sinopac.Api.Sor.Models;

/// <summary>
/// An order as its order row and report rows tell it, field by field.
/// </summary>
public sealed class SorOrder
{
    private readonly Dictionary<string, string> _fields = new();
    private readonly List<string[]> _dealDetails = new();

    /// <summary>
    /// "" for a field that no row has given.
    /// </summary>
    public string this[string name] => _fields.GetValueOrDefault(name, string.Empty);

    internal void SetFields(SorRowLayout layout, string[] row, SorAccountCollection accounts)
    {
        for (var i = 0; i < layout.FieldNames.Count && i < row.Length; i++)
        {
            if (row[i].Length > 0)
                _fields[layout.FieldNames[i]] = row[i];
        }

        var account = accounts.Values.FirstOrDefault(a => a.Number == this["IvacNo"]);
        if (account == null)
            return;
        _fields.TryAdd("BrkNo", account.BrokerId);
        _fields.TryAdd("SubacNo", account.SubAccountNumber);
    }

    public void SetReportFields(ReportTable table, string[] row, SorAccountCollection accounts) =>
        SetFields(table, row, accounts);

    public void AddDealDetail(string[] row) => _dealDetails.Add(row);
}
