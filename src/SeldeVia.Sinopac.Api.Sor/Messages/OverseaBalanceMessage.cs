using SeldeVia.Sinopac.Api.Sor.Serialization;
using Newtonsoft.Json;

namespace SeldeVia.Sinopac.Api.Sor.Messages;

/// <summary>
/// The authenticated user's overseas balance, the answer to a QBalF query.
/// </summary>
public sealed record OverseaBalanceMessage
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
    /// Gets the currency.
    /// </summary>
    [JsonProperty("CURRENCY")]
    public string Currency { get; init; } = string.Empty;

    /// <summary>
    /// Gets the balance.
    /// </summary>
    [JsonProperty("EXAMT")]
    public decimal Balance { get; init; }

    /// <summary>
    /// Gets the unrealized P&amp;L.
    /// </summary>
    [JsonProperty("UNPL")]
    public decimal UnrealizedPnl { get; init; }

    /// <summary>
    /// Gets the realized P&amp;L.
    /// </summary>
    [JsonProperty("RPRL")]
    public decimal RealizedPnl { get; init; }

    /// <summary>
    /// Gets the equity.
    /// </summary>
    [JsonProperty("BALV")]
    public decimal Equity { get; init; }
}
