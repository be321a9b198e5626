/*
 * Tells CsvHelper which header columns fill each property of the raw instrument record. The
 * repository reads that record and turns it into Instrument entities.
 */
using CsvHelper.Configuration;
using CsvHelper.Configuration.Attributes;

namespace SeldeVia.SignalTrader.Infrastructure.Persistence.Mappers
{
    /// <summary>
    /// <para>商品代號原始資料模型 : CSV Export Mapping</para>
    /// </summary>
    public sealed class InstrumentClassMap : ClassMap<InstrumentCsvRawData>
    {
        public InstrumentClassMap()
        {
            // The header names must match the CSV file's header row exactly.
            Map(m => m.Exchange, true).Name("交易所代碼");
            Map(m => m.Symbol, true).Name("品種代碼");
            Map(m => m.Description, true).Name("品種名稱");
        }
    }

    /// <summary>
    /// Properties default to empty strings so that callers such as Description.Contains never see
    /// null on a default instance.
    /// </summary>
    public sealed record InstrumentCsvRawData
    {
        public string Symbol { get; init; } = string.Empty;
        public string Exchange { get; init; } = string.Empty;
        public string Description { get; init; } = string.Empty;
    }
}
