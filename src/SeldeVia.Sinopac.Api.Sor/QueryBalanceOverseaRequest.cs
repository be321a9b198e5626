/*
 * Builds the overseas balance query, task code QBalF, adding the account under Bkno and Ivac and
 * the currency's ToString() text under CURRENCY. Each setter changes this instance and returns it
 * for chaining. Equality, hashing and printing defer to the base record, with this type's name and
 * EqualityContract swapped in.
 */
using System;
using System.Text;
using SeldeVia.Sinopac.Api.Sor.Models;

namespace SeldeVia.Sinopac.Api.Sor;

public record QueryBalanceOverseaRequest : SorQueryRequest
{
    public const string TaskId = "QBalF";

    public QueryBalanceOverseaRequest(SequenceNumber queryId) : base(TaskId, queryId)
    {
    }
    /// <summary>
    /// A repeated call keeps the first account, because AddParameter ignores keys that are already
    /// present.
    /// </summary>
    public QueryBalanceOverseaRequest Account(SorAccount account)
    {
        AddParameter("Bkno", account.BrokerId);
        AddParameter("Ivac", account.Number);
        return this;
    }
    public QueryBalanceOverseaRequest Currency(OverseaCurrency currency)
    {
        AddParameter("CURRENCY", currency.ToString());
        return this;
    }

    #region Internal
    public override string? ToString()
    {
        StringBuilder stringBuilder = new StringBuilder();
        stringBuilder.Append("QueryBalanceOverseaRequest");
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
    /// The reference check returns early; otherwise the base compares type, task code, sequence
    /// number object and dictionary reference.
    /// </summary>
    public virtual bool Equals(QueryBalanceOverseaRequest? other) =>
        (object)this == other || base.Equals(other);
    protected QueryBalanceOverseaRequest(QueryBalanceOverseaRequest original) : base(original)
    {
    }
    protected override Type EqualityContract => typeof(QueryBalanceOverseaRequest);
    #endregion
}
