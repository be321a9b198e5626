using SeldeVia.Sinopac.Api.Sor.Serialization;
using Newtonsoft.Json;

namespace SeldeVia.Sinopac.Api.Sor.Messages;

/// <summary>
/// Message sent by the SOR server for each of the domestic positions being held by the authenticated user
/// in response to a <see cref="QueryPositionDomesticRequest"/>.
/// </summary>
public sealed record DomesticPositionMessage
{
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
    /// Gets the date on which the position was entered.
    /// </summary>
    [JsonProperty("TDATE"), JsonConverter(typeof(DateStringToDateOnlyConverter))]
    public DateOnly OpeningDate { get; init; }

    /// <summary>
    /// Gets the side of the position.
    /// </summary>
    [JsonProperty("SIDE")]
    public string Side { get; init; } = string.Empty;

    /// <summary>
    /// Gets the symbol.
    /// </summary>
    [JsonProperty("SYMB")]
    public string Symbol { get; init; } = string.Empty;

    /// <summary>
    /// Gets the initial position quantity.
    /// </summary>
    [JsonProperty("OQTY")]
    public decimal Quantity { get; init; }

    /// <summary>
    /// Gets the average cost of the initial position.
    /// </summary>
    [JsonProperty("TPRI")]
    public decimal AveragePrice { get; init; }

    /// <summary>
    /// Gets the currency.
    /// </summary>
    [JsonProperty("DTYPE")]
    public string Currency { get; init; } = string.Empty;

    /// <summary>
    /// Gets the message.
    /// </summary>
    [JsonProperty("MSG")]
    public string Message { get; init; } = string.Empty;

    /// <summary>
    /// Gets the initial margins.
    /// </summary>
    [JsonProperty("OTAMT")]
    public decimal InitialMargins { get; init; }

    /// <summary>
    /// Gets the maintenance margins.
    /// </summary>
    [JsonProperty("MTAMT")]
    public decimal MaintenanceMargins { get; init; }

    /// <summary>
    /// Gets the unrealized profit and loss, the gain or loss of the current position obtained by comparing the
    /// latest quote and the original cost, excluding service charges, fees, taxes, and options premiums.
    /// </summary>
    [JsonProperty("FUTEAMT")]
    public decimal UnrealizedPnl { get; init; }

    /// <summary>
    /// Gets the task identifier.
    /// </summary>
    [JsonProperty("TASKID")]
    public string TaskId { get; init; } = string.Empty;
}
