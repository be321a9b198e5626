namespace SeldeVia.SignalTrader.Infrastructure.IO.Abstractions
{
    /// <summary>
    /// 將檔案中的一行內容轉換為 <typeparamref name="TRawData"/>
    /// </summary>
    public interface IRawDataMapper<out TRawData> where TRawData : class, IRawData, new()
    {
        TRawData Map(string filePath, string line);
    }
}
