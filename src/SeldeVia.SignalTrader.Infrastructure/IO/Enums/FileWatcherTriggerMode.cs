namespace SeldeVia.SignalTrader.Infrastructure.IO.Enums
{
    public enum FileWatcherTriggerMode
    {
        /// <summary>
        /// 由檔案系統事件觸發
        /// </summary>
        Event,
        /// <summary>
        /// 定時檢查檔案的變動
        /// </summary>
        Time
    }
}
