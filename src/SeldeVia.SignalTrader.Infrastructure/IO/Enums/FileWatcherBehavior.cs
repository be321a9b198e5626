using System;

namespace SeldeVia.SignalTrader.Infrastructure.IO.Enums
{
    [Flags]
    public enum FileWatcherBehavior
    {
        None = 0,
        /// <summary>
        /// 記住每個檔案最後處理的行，只通知其後新增的行
        /// </summary>
        RememberLastLine = 1
    }
}
