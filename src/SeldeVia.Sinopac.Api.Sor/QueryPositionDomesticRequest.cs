/*
 * Builds the domestic position query, task code QINV, from the account under Bkno and Ivac and a
 * QSUM flag, using chainable setters that change and return this instance. The sealed record keeps
 * the base equality and hashing and prints its own type name.
 */
using System;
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
}
