/*
 * Sends a text message to the LINE Notify API. The message is posted as a form field with the
 * token as a bearer credential. The base address comes from the LineNotify:BaseAddress
 * configuration key, or falls back to the constant.
 */
using Microsoft.Extensions.Configuration;
using RestSharp;

namespace SeldeVia.SignalTrader.Infrastructure.Notifications
{
    public sealed class NotificationService
    {
        public const string BaseAddress = "https://notify-api.line.me";
        private readonly RestClient _restClient;

        public NotificationService(IConfiguration configuration)
        {
            _restClient = new RestClient(configuration["LineNotify:BaseAddress"] ?? BaseAddress);
        }

        public async Task SendAsync(LineNotification notification)
        {
            // Without a token nothing is sent, and the call still completes normally.
            if (string.IsNullOrWhiteSpace(notification.Token))
                return;

            // Failures are never reported to the caller: the response is discarded and any
            // exception is swallowed.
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
