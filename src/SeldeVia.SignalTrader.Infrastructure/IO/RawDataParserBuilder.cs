using SeldeVia.SignalTrader.Infrastructure.IO.Abstractions;
using System;

namespace SeldeVia.SignalTrader.Infrastructure.IO
{
    /// <summary>
    /// 建構檔案監視器所用的解析器
    /// </summary>
    public sealed class RawDataParserBuilder<TRawData> where TRawData : class, IRawData, new()
    {
        private IRawDataMapper<TRawData> _mapper;

        public RawDataParserBuilder<TRawData> WithMapper(IRawDataMapper<TRawData> mapper)
        {
            _mapper = mapper;
            return this;
        }

        public IRawDataMapper<TRawData> Build()
        {
            return _mapper ?? throw new InvalidOperationException("Missing mapper for building parser");
        }
    }
}
