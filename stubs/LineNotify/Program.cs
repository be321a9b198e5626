// Stand-in for LINE Notify, which has ended and can't be had. POST /api/notify with
// "Authorization: Bearer TOKEN" and a form field "message": 200 and the message printed for a token
// listed in line-notify.json beside it, 401 for any other token, 400 without a message.
// Start: dotnet run --project stubs/LineNotify -- --urls http://127.0.0.1:5090
using System.Text.Json;

var tokens = JsonSerializer.Deserialize<Dictionary<string, string[]>>(
    File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "line-notify.json")))!["Tokens"];

var app = WebApplication.CreateBuilder(args).Build();
app.MapPost("/api/notify", async (HttpRequest request) =>
{
    var authorization = request.Headers.Authorization.ToString();
    if (!authorization.StartsWith("Bearer ") || !tokens.Contains(authorization["Bearer ".Length..]))
        return Results.Json(new { status = 401, message = "Invalid access token" }, statusCode: 401);

    var message = request.HasFormContentType ? (await request.ReadFormAsync())["message"].ToString() : string.Empty;
    if (string.IsNullOrEmpty(message))
        return Results.Json(new { status = 400, message = "message: must not be empty" }, statusCode: 400);

    Console.WriteLine($"LINE Notify [{authorization["Bearer ".Length..]}]: {message}");
    return Results.Json(new { status = 200, message = "ok" });
});
app.Run();
