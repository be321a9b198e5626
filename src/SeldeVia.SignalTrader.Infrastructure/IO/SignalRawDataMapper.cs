using SeldeVia.SignalTrader.Infrastructure.IO.Abstractions;
using System;
using System.Globalization;

namespace SeldeVia.SignalTrader.Infrastructure.IO
{
    /// <summary>
    /// 解析 MultiCharts 訊號檔的一行：yyyy/MM/dd HH:mm:ss,Symbol,Position,Price；策略名稱取自檔名
    /// </summary>
    public sealed class SignalRawDataMapper : IRawDataMapper<MultiChartsSignalRawData>
    {
        public MultiChartsSignalRawData Map(string filePath, string line)
        {
            var fields = line.Split(',');
            if (fields.Length != 4)
                throw new FormatException($"Invalid signal line: {line}");

            return new MultiChartsSignalRawData
            {
                StrategyName = FileHelper.GetStrategyNameByFile(filePath),
                DateTime = DateTime.ParseExact(fields[0].Trim(), "yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture),
                Symbol = fields[1].Trim(),
                Position = int.Parse(fields[2].Trim(), CultureInfo.InvariantCulture),
                Price = decimal.Parse(fields[3].Trim(), CultureInfo.InvariantCulture)
            };
        }
    }
}
