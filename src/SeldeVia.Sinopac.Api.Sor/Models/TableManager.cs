/*
 * Reads every table of the sign-in result and keeps the layouts named ORD: or RPT: under the name
 * after that prefix; other tables are skipped.
 */
namespace SeldeVia.Sinopac.Api.Sor.Models;

/// <summary>
/// The order (ORD:name) and report (RPT:name) layouts of the sign-in result, by name.
/// </summary>
public sealed class TableManager
{
    private readonly Dictionary<string, OrderTable> _orderTables = new();
    private readonly Dictionary<string, ReportTable> _reportTables = new();

    public void ParseSignInResult(SorTaskResult signInResult)
    {
        for (uint i = 0; i < signInResult.TablesCount; i++)
        {
            var table = signInResult.GetTable(i);
            var name = table.Properties.Name;
            var fields = new List<string>();
            for (uint k = 0; k < table.Fields.Count; k++)
                fields.Add(table.Fields.GetField(k)?.Properties.Name ?? string.Empty);

            // A later table with the same name after the prefix replaces the earlier one.
            if (name.StartsWith("ORD:"))
                _orderTables[name[4..]] = new OrderTable(name[4..], fields);
            else if (name.StartsWith("RPT:"))
                _reportTables[name[4..]] = new ReportTable(name[4..], fields);
        }
    }

    public OrderTable? GetOrderTable(string name) => _orderTables.GetValueOrDefault(name);

    public ReportTable? RptTable(string name) => _reportTables.GetValueOrDefault(name);

    public void Clear()
    {
        _orderTables.Clear();
        _reportTables.Clear();
    }
}
