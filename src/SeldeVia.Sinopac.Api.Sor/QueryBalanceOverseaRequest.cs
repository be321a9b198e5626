/*
 * Builds the overseas balance query, task code QBalF, adding the account under Bkno and Ivac and
 * the currency's ToString() text under CURRENCY. Each setter changes this instance and returns it
 * for chaining. Equality, hashing and printing defer to the base record, with this type's name and
 * EqualityContract swapped in.
 */
using System;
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
}
