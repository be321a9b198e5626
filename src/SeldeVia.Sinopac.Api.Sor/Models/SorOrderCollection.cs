/*
 * Keeps one SorOrder per original SOR record id; the overload with a row also fills the new
 * order's fields from it.
 */
namespace SeldeVia.Sinopac.Api.Sor.Models;

/// <summary>
/// Orders keyed by their original SOR record id.
/// </summary>
public sealed class SorOrderCollection
{
    private readonly Dictionary<string, SorOrder> _orders = new();

    public SorOrder AddSorOrd(OrderTable table, string orgSorRid, string[] row, SorAccountCollection accounts)
    {
        var order = AddSorOrd(table, orgSorRid);
        order.SetFields(table, row, accounts);
        return order;
    }

    public SorOrder AddSorOrd(OrderTable table, string orgSorRid)
    {
        var order = new SorOrder();
        // An id already present is overwritten, so adding it again drops the earlier order and its
        // fields.
        _orders[orgSorRid] = order;
        return order;
    }

    public SorOrder? SorOrdAtKey(string orgSorRid) => _orders.GetValueOrDefault(orgSorRid);

    public void Clear() => _orders.Clear();
}
