/*
 * Loads the whole instrument mapping CSV, through the class map, into Instrument entities on every
 * call. It classifies each row from its description.
 */
using CsvHelper;
using SeldeVia.SignalTrader.Core.Abstraction;
using SeldeVia.SignalTrader.Core.Entities;
using SeldeVia.SignalTrader.Core.Enums;
using SeldeVia.SignalTrader.Infrastructure.Persistence.Mappers;
using System.Globalization;
using System.Text;

namespace SeldeVia.SignalTrader.Infrastructure.Persistence.Repositories
{
    /// <summary>
    /// 透過 CSV 檔案存放及管理商品代號對照資料的存取庫
    /// </summary>
    public sealed class InstrumentCsvRepository : IInstrumentRepository
    {
        /// <summary>
        /// This relative name resolves against the process's current working directory.
        /// </summary>
        private const string CsvFile = "instrument-mapping.csv";

        public async Task<IEnumerable<Instrument>> GetInstrumentsAsync()
        {
            var instruments = new List<Instrument>();

            using var reader = new StreamReader(CsvFile, Encoding.UTF8);
            using var csv = new CsvReader(reader, CultureInfo.InvariantCulture);
            csv.Context.RegisterClassMap<InstrumentClassMap>();

            // GetRecords yields rows lazily while the reader is open, so the loop must finish
            // before the using scope ends.
            foreach (var item in csv.GetRecords<InstrumentCsvRawData>())
            {
                instruments.Add(new Instrument(
                    item.Symbol,
                    item.Description,
                    item.Exchange,
                    item.Description.Contains("選") ? InstrumentType.StockOption : InstrumentType.FuturesContract
                ));
            }

            // Reading is synchronous. The completed list is only wrapped in a Task.
            return await Task.FromResult(instruments);
        }
    }
}
