using RestSharp;

namespace SeldeVia.SignalTrader.Infrastructure.Notifications
{
    public sealed class NotificationService
    {
        private readonly RestClient _restClient;

        public NotificationService()
        {
            _restClient = new RestClient("https://notify-api.line.me");
        }

        public async Task SendAsync(LineNotification notification)
        {
            if (string.IsNullOrWhiteSpace(notification.Token))
                return;

            try
            {
                var request = new RestRequest("/api/notify", Method.Post)
                    .AddHeader("Authorization", "Bearer " + notification.Token)
                    .AddHeader("Content-Type", "application/x-www-form-urlencoded")
                    .AddParameter("message", notification.Message);
                await _restClient.ExecuteAsync(request);
            }
            catch
            {
            }
        }
    }
}
