/*
 * Holds one order's fields as an immutable record: each value is set once through an object
 * initializer and afterwards only read, and a changed copy comes from a with expression.
 */
namespace SeldeVia.Sinopac.Api.Sor.Messages;

/// <summary>
/// As a sealed record, two instances compare equal only when every property below holds the same
/// value, and hashing uses them all as well.
/// </summary>
public sealed record OrderMessage
{
    /// <summary>
    /// Each string property starts as an empty string rather than null, so an omitted field reads
    /// as empty; nothing here parses or checks a value, so each stays as the text it was given.
    /// </summary>
    public string OriginalSorRID { get; init; } = string.Empty;
    public string OriginalClientOrderId { get; init; } = string.Empty;
    public string OrgSesName { get; init; } = string.Empty;
    public string OriginaSorRID { get; init; } = string.Empty;
    public string OrgFromUID { get; init; } = string.Empty;
    public string OrgUser { get; init; } = string.Empty;
    public string OrgSrc { get; init; } = string.Empty;
    public string OrgUsrDef { get; init; } = string.Empty;
    public string OrgSalesNo { get; init; } = string.Empty;
    public string BrkNo { get; init; } = string.Empty;
    public string IvacNo { get; init; } = string.Empty;
    public string SubacNo { get; init; } = string.Empty;
    public string Side { get; init; } = string.Empty;
    public string Symbol { get; init; } = string.Empty;
    public string OrgTIF { get; init; } = string.Empty;
    public string OrgPriType { get; init; } = string.Empty;
    public string OrgPri { get; init; } = string.Empty;
    public string DealPri { get; init; } = string.Empty;
    public string OrgQty { get; init; } = string.Empty;
    public string DealQty { get; init; } = string.Empty;
    public string OrgPosEff { get; init; } = string.Empty;
    public string OrdNo { get; init; } = string.Empty;
    public string Pri { get; init; } = string.Empty;
    public string PriType { get; init; } = string.Empty;
    public string TIF { get; init; } = string.Empty;
    public string PosEff { get; init; } = string.Empty;
    public string LeavesQty { get; init; } = string.Empty;
    public string CumQty { get; init; } = string.Empty;
    public string CumAmt { get; init; } = string.Empty;
    public string CumAmtLeg1 { get; init; } = string.Empty;
    public string CumAmtLeg2 { get; init; } = string.Empty;
    public string TrxHHMMSSsss { get; init; } = string.Empty;
    public string LastDealHHMMSSsss { get; init; } = string.Empty;
    /// <summary>
    /// This is the only non-string property; left unset it holds 0, which cannot be told apart from
    /// an explicit 0.
    /// </summary>
    public int OrderStatus { get; init; }
    public string LastMessage { get; init; } = string.Empty;
}
