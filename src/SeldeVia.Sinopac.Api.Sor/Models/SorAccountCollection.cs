/*
 * Holds the accounts of the sign-in, rebuilt from its account table; each record becomes one
 * SorAccount carrying the same CA library name and sgnact.
 */
namespace SeldeVia.Sinopac.Api.Sor.Models;

public sealed class SorAccountCollection
{
    public List<SorAccount> Values { get; } = new();

    /// <summary>
    /// One account a record of the sign-in's account table (BrkNo, IvacNo, SubacNo).
    /// </summary>
    public void ParseFromSorTable(SorTable table, string caDllName, int sgnact)
    {
        var brokerId = table.Fields.IndexOf("BrkNo");
        var number = table.Fields.IndexOf("IvacNo");
        var subAccount = table.Fields.IndexOf("SubacNo");
        // Values is emptied first, so a second parse replaces the accounts rather than adding to
        // them.
        Values.Clear();
        for (uint record = 0; record < table.RecordsCount; record++)
        {
            Values.Add(new SorAccount(table.RetrieveValue(record, brokerId), table.RetrieveValue(record, number),
                table.RetrieveValue(record, subAccount), caDllName, sgnact));
        }
    }

    public void Clear() => Values.Clear();
}
