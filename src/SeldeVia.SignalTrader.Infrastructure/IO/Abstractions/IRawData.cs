namespace SeldeVia.SignalTrader.Infrastructure.IO.Abstractions
{
    /// <summary>
    /// 檔案監視器自檔案內容解析出的一筆原始資料
    /// </summary>
    public interface IRawData
    {
    }
}
