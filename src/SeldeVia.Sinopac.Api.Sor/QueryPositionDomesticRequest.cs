/*
 * Builds the domestic position query, task code QINV, from the account under Bkno and Ivac and a
 * QSUM flag, using chainable setters that change and return this instance. The sealed record keeps
 * the base equality and hashing and prints its own type name.
 */
using System;
using System.Text;
using SeldeVia.Sinopac.Api.Sor.Models;

namespace SeldeVia.Sinopac.Api.Sor;

public sealed record QueryPositionDomesticRequest : SorQueryRequest
{
    public const string TaskId = "QINV";
    
    public QueryPositionDomesticRequest(SequenceNumber queryId) : base(TaskId, queryId)
    {
    }
    public QueryPositionDomesticRequest Account(SorAccount account)
    {
        AddParameter("Bkno", account.BrokerId);
        AddParameter("Ivac", account.Number);
        return this;
    }
    /// <summary>
    /// True sends QSUM=Y and false sends QSUM=N; if this is never called, QSUM is left out of the
    /// message.
    /// </summary>
    public QueryPositionDomesticRequest IsSummary(bool isSummary)
    {
        AddParameter("QSUM", isSummary ? "Y" : "N");
        return this;
    }

    #region Internal
    public override string? ToString()
    {
        StringBuilder stringBuilder = new StringBuilder();
        stringBuilder.Append("QueryPositionDomesticRequest");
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
    public bool Equals(QueryPositionDomesticRequest? other) =>
        (object)this == other || base.Equals(other);
    /// <summary>
    /// Private because the record is sealed and serves only with-expressions; the new record shares
    /// the parameter dictionary.
    /// </summary>
    private QueryPositionDomesticRequest(QueryPositionDomesticRequest original) : base(original)
    {
    }
    #endregion
}
