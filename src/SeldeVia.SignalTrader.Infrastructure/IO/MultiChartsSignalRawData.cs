using SeldeVia.SignalTrader.Infrastructure.IO.Abstractions;
using System;

namespace SeldeVia.SignalTrader.Infrastructure.IO
{
    /// <summary>
    /// MultiCharts 訊號檔中的一行：策略在訊號後的市場部位
    /// </summary>
    public sealed class MultiChartsSignalRawData : IRawData
    {
        public string StrategyName { get; set; } = string.Empty;

        public DateTime DateTime { get; set; }

        public string Symbol { get; set; } = string.Empty;

        /// <summary>
        /// 訊號後策略的市場部位（正數為多單，負數為空單）
        /// </summary>
        public int Position { get; set; }

        public decimal Price { get; set; }

        public override string ToString() => $"{StrategyName} {DateTime:yyyy/MM/dd HH:mm:ss} {Symbol} Position={Position} Price={Price}";
    }
}
