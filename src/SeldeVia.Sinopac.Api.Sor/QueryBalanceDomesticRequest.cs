/*
 * Builds the domestic balance query, task code QBal, by adding the account's broker id and number
 * under bkno and ivac and a currency under MCODE. Each setter changes this instance and returns it
 * for chaining. The record members defer to the base, adding only the type name in ToString and
 * this type's EqualityContract.
 */
using System;
using System.Text;
using SeldeVia.Sinopac.Api.Sor.Models;

namespace SeldeVia.Sinopac.Api.Sor;

public record QueryBalanceDomesticRequest : SorQueryRequest
{
    public const string TaskId = "QBal";

    public QueryBalanceDomesticRequest(SequenceNumber queryId) : base(TaskId, queryId)
    {
    }
    /// <summary>
    /// These keys are lowercase, unlike the Bkno and Ivac used by the other queries, and they are
    /// sent exactly as written.
    /// </summary>
    public QueryBalanceDomesticRequest Account(SorAccount account)
    {
        AddParameter("bkno", account.BrokerId);
        AddParameter("ivac", account.Number);
        return this;
    }
    public QueryBalanceDomesticRequest CurrencyCode(DomesticCurrencyCode currencyCode)
    {
        // The currency's ToString() text is sent as the value.
        AddParameter("MCODE", currencyCode.ToString());
        return this;
    }

    #region Internal
    public override string? ToString()
    {
        StringBuilder stringBuilder = new StringBuilder();
        stringBuilder.Append("QueryBalanceDomesticRequest");
        stringBuilder.Append(" { ");
        if (this.PrintMembers(stringBuilder))
        {
            stringBuilder.Append(' ');
        }

        stringBuilder.Append('}');
        return stringBuilder.ToString();
    }
    protected override bool PrintMembers(StringBuilder builder)
    {
        bool result;
        if (base.PrintMembers(builder))
        {
            result = true;
        }
        else
        {
            result = false;
        }

        return result;
    }
    public override int GetHashCode() =>
        base.GetHashCode();
    /// <summary>
    /// Requests of other types never compare equal, because the base check also compares
    /// EqualityContract.
    /// </summary>
    public virtual bool Equals(QueryBalanceDomesticRequest? other) =>
        (object)this == other || base.Equals(other);
    protected QueryBalanceDomesticRequest(QueryBalanceDomesticRequest original) : base(original)
    {
    }
    protected override Type EqualityContract => typeof(QueryBalanceDomesticRequest);
    #endregion
}
