using System;

namespace SeldeVia.SignalTrader.Infrastructure.IO.Events
{
    public sealed class RawDataEvent<TRawData> : EventArgs
    {
        public RawDataEvent(TRawData data)
        {
            Data = data;
        }

        public TRawData Data { get; }
    }
}
