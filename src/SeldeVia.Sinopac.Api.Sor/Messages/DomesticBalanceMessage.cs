using SeldeVia.Sinopac.Api.Sor.Serialization;
using Newtonsoft.Json;

namespace SeldeVia.Sinopac.Api.Sor.Messages;

/// <summary>
/// Message sent by the SOR server in response to a <see cref="QueryBalanceDomesticRequest"/>. Contains
/// information about the authenticated user's domestic positions and equity.
/// </summary>
public sealed record DomesticBalanceMessage
{
    /// <summary>
    /// Gets the task identifier.
    /// </summary>
    [JsonProperty("TASKID")]
    public string TaskId { get; init; } = string.Empty;

    /// <summary>
    /// Gets the query time.
    /// </summary>
    [JsonProperty("TIME"), JsonConverter(typeof(TimeStringToTimeOnlyConverter))]
    public TimeOnly QueryTime { get; init; }

    /// <summary>
    /// Gets the quote date.
    /// </summary>
    [JsonProperty("ODATE"), JsonConverter(typeof(DateStringToDateOnlyConverter))]
    public DateOnly QuoteDate { get; init; }

    /// <summary>
    /// Gets the quote time.
    /// </summary>
    [JsonProperty("QTIME"), JsonConverter(typeof(TimeStringToTimeOnlyConverter))]
    public TimeOnly QuoteTime { get; init; }

    /// <summary>
    /// Gets the broker identifier.
    /// </summary>
    [JsonProperty("BKNO")]
    public string BrokerId { get; init; } = string.Empty;

    /// <summary>
    /// Gets the account number.
    /// </summary>
    [JsonProperty("ACNO")]
    public string AccountNumber { get; init; } = string.Empty;

    /// <summary>
    /// Gets the currency code.
    /// </summary>
    [JsonProperty("MCODE")]
    public string CurrencyCode { get; init; } = string.Empty;

    /// <summary>
    /// Gets the initial margins.
    /// </summary>
    [JsonProperty("IMAMT")]
    public decimal InitialMargins { get; init; }

    /// <summary>
    /// Gets the maintenance margins.
    /// </summary>
    [JsonProperty("MMAMT")]
    public decimal MaintenanceMargins { get; init; }

    /// <summary>
    /// Gets the unrealized P&amp;L.
    /// </summary>
    [JsonProperty("UNPL")]
    public decimal UnrealizedPnlFutures { get; init; }

    /// <summary>
    /// Gets the balance.
    /// </summary>
    [JsonProperty("EXAMT")]
    public decimal Balance { get; init; }

    /// <summary>
    /// Gets the commission.
    /// </summary>
    [JsonProperty("FEE")]
    public decimal Commission { get; init; }

    /// <summary>
    /// Gets the tax.
    /// </summary>
    [JsonProperty("FTAX")]
    public decimal Tax { get; init; }

    /// <summary>
    /// Gets the realized P&amp;L.
    /// </summary>
    [JsonProperty("RPRL")]
    public decimal RealizedPnlFutures { get; init; }

    /// <summary>
    /// Gets the exchange rate.
    /// </summary>
    [JsonProperty("EXRATE")]
    public decimal ExchangeRate { get; init; }

    /// <summary>
    /// Gets the unrealized P&amp;L from option transactions.
    /// </summary>
    [JsonProperty("VPAMT")]
    public decimal UnrealizedPnlOptions { get; init; }

    /// <summary>
    /// Gets the realized P&amp;L from option transactions.
    /// </summary>
    [JsonProperty("ORLPL")]
    public decimal RealizedPnlOptions { get; init; }

    /// <summary>
    /// Gets the premium paid for purchasing long positions.
    /// </summary>
    [JsonProperty("PMAMT")]
    public decimal PremiumPaid { get; init; }

    /// <summary>
    /// Gets the equity.
    /// </summary>
    [JsonProperty("BALV")]
    public decimal Equity { get; init; }
}
