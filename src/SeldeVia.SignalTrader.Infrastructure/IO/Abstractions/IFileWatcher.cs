namespace SeldeVia.SignalTrader.Infrastructure.IO.Abstractions
{
    /// <summary>
    /// 檔案監視器
    /// </summary>
    public interface IFileWatcher<TRawData> : IDisposable where TRawData : class, IRawData, new()
    {
        bool Started { get; }

        void Start();

        void Stop();
    }
}
