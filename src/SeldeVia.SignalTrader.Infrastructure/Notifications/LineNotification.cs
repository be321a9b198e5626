namespace SeldeVia.SignalTrader.Infrastructure.Notifications
{
    /// <summary>
    /// Line 推播通知資訊
    /// </summary>
    /// <param name="Token">Line Token</param>
    /// <param name="Message">欲向該 Token 通知的訊息</param>
    public record LineNotification(string Token, string Message);
}
