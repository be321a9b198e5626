/*
 * Builds the domestic balance query, task code QBal, by adding the account's broker id and number
 * under bkno and ivac and a currency under MCODE. Each setter changes this instance and returns it
 * for chaining. The record members defer to the base, adding only the type name in ToString and
 * this type's EqualityContract.
 */
using System;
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
}
