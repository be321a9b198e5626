/*
 * Exercises SorClient against a server at a fixed loopback address. The tests cover sign-in with
 * its replay of earlier reports, refused sign-ins, disconnect, password change, orders with their
 * acknowledgements, rate limit and signing, balance and position queries, and disposal. Two
 * synchronous tests check request building and the JSON date and time converters. Each async test
 * attaches handlers before the call that triggers them, then awaits a TaskCompletionSource with
 * StandIn.Timeout. A user held by an open client is refused to a second client, so a test must
 * dispose an earlier client before signing that user in again.
 */
using System.Collections.Concurrent;
using System.Diagnostics;
using Newtonsoft.Json;
using SeldeVia.Sinopac.Api.Sor;
using SeldeVia.Sinopac.Api.Sor.Messages;
using SeldeVia.Sinopac.Api.Sor.Models;

namespace SignalTrader.Tests;

public class SorClientTests
{
    /// <summary>
    /// Every sign-in goes to this address; one refused-sign-in case uses a different port instead.
    /// </summary>
    private const string Address = "127.0.0.1:7500";
    /// <summary>The stand-in calls back on the client's own thread, where a test that goes on could delete the client.</summary>
    private const TaskCreationOptions Async = TaskCreationOptions.RunContinuationsAsynchronously;

    /// <summary>
    /// Returns once OnConnected fires. Passing an existing client lets a test attach handlers
    /// before sign-in, or sign in again on a client that was refused. Each call adds another
    /// OnConnected handler; older ones only retry completed sources.
    /// </summary>
    private static async Task<SorClient> SignInAsync(string user, string password, SorClient? client = null)
    {
        client ??= new SorClient();
        var connected = new TaskCompletionSource(Async);
        // Subscribed before Connect, so an early OnConnected is not missed.
        client.OnConnected += _ => connected.TrySetResult();
        client.Connect(Address, "FUT", user, password);
        await connected.Task.WaitAsync(StandIn.Timeout);
        return client;
    }

    /// <summary>The fill of the order of that side and symbol; the sign-in's replay brings earlier orders too.</summary>
    private static TaskCompletionSource<OrderMessage> NextFill(SorClient client, string side, string symbol)
    {
        var filled = new TaskCompletionSource<OrderMessage>(Async);
        // The handler stays attached after a match; later messages only call TrySetResult on a
        // completed source.
        client.OrderMessageReceived += (_, message) =>
        {
            // Matches status 2 with the wanted side and symbol; the first such message wins.
            if ((message.OrderStatus, message.Side, message.Symbol) == (2, side, symbol)) filled.TrySetResult(message);
        };
        return filled;
    }

    [Fact]
    public async Task SignInReadsAccountsAndReplaysEarlierReports()
    {
        // The first client buys and fills MXFL6 and is then disposed, so the same user can sign in
        // again below.
        using (var first = await SignInAsync("A123456789", "sor1234"))
        {
            var filled = NextFill(first, "B", "MXFL6");
            first.PlaceOrderDomestic(first.GetAccounts()[0], SorOrderSide.Buy, "MXFL6", 1, SorOrderType.Market, SorTimeInForce.Ioc, 0);
            await filled.Task.WaitAsync(StandIn.Timeout);
        }

        using var second = new SorClient();
        // Attached before sign-in, so the replayed fill of the first client's order is caught.
        var replayed = NextFill(second, "B", "MXFL6");
        var errors = new ConcurrentQueue<int>();
        second.Error = (code, _) => errors.Enqueue(code);
        await SignInAsync("A123456789", "sor1234", second);

        Assert.Empty(errors);
        // One account is expected, and its ToString joins the broker and account numbers with a
        // dash.
        Assert.Equal("F002000-9801234", Assert.Single(second.GetAccounts()).ToString());
        await replayed.Task.WaitAsync(StandIn.Timeout);
    }

    [Theory]
    [InlineData(Address, "A123456789", "wrong", 20004)]
    [InlineData(Address, "Z000000000", "sor1234", 20003)]
    [InlineData("127.0.0.1:7501", "A123456789", "sor1234", 10061)]
    public async Task RefusedSignInReachesErrorAndOnConnection(string address, string user, string password, int code)
    {
        using var client = new SorClient();
        var error = new TaskCompletionSource<int>(Async);
        var raw = new ConcurrentQueue<string>();
        client.Error = (errorCode, _) => error.TrySetResult(errorCode);
        client.OnConnection = (_, message) => raw.Enqueue(message);

        client.Connect(address, "FUT", user, password);

        Assert.Equal(code, await error.Task.WaitAsync(StandIn.Timeout));
        // Polled rather than awaited, because the raw text may arrive before or after Error, among
        // other OnConnection texts.
        await StandIn.EventuallyAsync(() => raw.Any(message => message.Contains(code.ToString())));
    }

    [Fact]
    public async Task DisconnectRaisesDisconnectedAndClearsAccounts()
    {
        using var client = await SignInAsync("A123456789", "sor1234");
        var disconnected = new TaskCompletionSource(Async);
        client.Disconnected = () => disconnected.TrySetResult();

        client.Disconnect();

        await disconnected.Task.WaitAsync(StandIn.Timeout);
        // Accounts read at sign-in do not survive the disconnect.
        Assert.Empty(client.GetAccounts());
        Assert.Equal(SorClientState.Disconnected, client.State);
    }

    [Fact]
    public async Task ChangePasswordAnswersThroughItsEventAndTheNewPasswordSignsIn()
    {
        using var client = await SignInAsync("G723456789", "sor7234");
        var results = new ConcurrentQueue<string>();
        client.OnChangePasswordResult = (_, _, result) => results.Enqueue(result);

        // Both requests give the old password: the first changes it, so the second no longer
        // matches and is refused.
        client.ChangePassword("G723456789", "sor7234", "new7234");
        client.ChangePassword("G723456789", "sor7234", "other");

        // The assertions below expect the answers in request order.
        await StandIn.EventuallyAsync(() => results.Count == 2);
        Assert.Equal("Password changed.", results.First());
        Assert.Contains("20004", results.Last());
        // Signing in again on the same client with the new password confirms the change.
        await SignInAsync("G723456789", "new7234", client);
    }

    [Fact]
    public async Task OrdersAreAcknowledgedAndTheirRawReportsArriveAndBuildOneOrder()
    {
        using var client = await SignInAsync("A123456789", "sor1234");
        var account = client.GetAccounts()[0];
        var acks = new ConcurrentQueue<uint>();
        var report = new TaskCompletionSource<string>(Async);
        // OnRequestAck reports every acknowledged request; only codes equal to OrderMessageCode
        // are counted below.
        client.OnRequestAck = (_, code, _) => acks.Enqueue(code);
        client.OnReport = (_, text) => report.TrySetResult(text);

        // The domestic fill is awaited before the oversea order goes out, so each NextFill sees
        // its own order; both orders are on TXFL6 but differ in side.
        var domestic = NextFill(client, "S", "TXFL6");
        client.PlaceOrderDomestic(account, SorOrderSide.Sell, "TXFL6", 2, SorOrderType.Limit, SorTimeInForce.Rod, 23010.25m);
        var message = await domestic.Task.WaitAsync(StandIn.Timeout);
        var oversea = NextFill(client, "B", "TXFL6");
        client.PlaceOrderOversea(account, SorOrderSide.Buy, "TXFL6", 1, SorOrderType.Limit, SorTimeInForce.Fok, 23005m);
        var overseaMessage = await oversea.Task.WaitAsync(StandIn.Timeout);

        // A sell of 2 at 23010.25 fills completely: CumQty 2, LeavesQty 0, and CumAmtLeg1 = 2 ×
        // 23010.25 = 46020.50, all as strings.
        Assert.Equal(("F002000", "9801234", "S", "TXFL6", "2", "23010.25", "2", "0", "46020.50"),
            (message.BrkNo, message.IvacNo, message.Side, message.Symbol, message.OrgQty, message.DealPri, message.CumQty, message.LeavesQty, message.CumAmtLeg1));
        // Fok on the oversea order shows up as OrgTIF "F".
        Assert.Equal(("B", "F", "1"), (overseaMessage.Side, overseaMessage.OrgTIF, overseaMessage.DealQty));
        // One order acknowledgement for each order placed, so two in all.
        Assert.Equal(2, acks.Count(code => code == SorFlowControlHandler.OrderMessageCode));
        Assert.StartsWith("TwfOrd\n", await report.Task.WaitAsync(StandIn.Timeout));
    }

    [Fact]
    public async Task OrdersFromSeveralThreadsAreAllSentAndThosePastTheRateWaitForTheNextWindow()
    {
        using var client = await SignInAsync("H823456789", "sor8234");
        var account = client.GetAccounts()[0];
        var fills = 0;
        // Incremented with Interlocked because fills come in on the client's thread while the test
        // polls the count.
        client.OrderMessageReceived += (_, message) => { if (message.OrderStatus == 2) Interlocked.Increment(ref fills); };
        var clock = Stopwatch.StartNew();

        // Eight long-running tasks place their orders at the same time on separate threads.
        // WhenAll completes only after every PlaceOrderDomestic call has returned.
        await Task.WhenAll(Enumerable.Range(0, 8).Select(_ => Task.Factory.StartNew(() =>
            client.PlaceOrderDomestic(account, SorOrderSide.Buy, "MXFL6", 1, SorOrderType.Market, SorTimeInForce.Ioc, 0),
            TaskCreationOptions.LongRunning)));

        // With at most four orders per 500 ms window, the second four cannot go out before the
        // window ends. Their calls therefore return no sooner than 500 ms after the start.
        Assert.True(clock.ElapsedMilliseconds >= 500, "ORate 4 in ORateMS 500: the last four wait for the next window.");
        // All eight orders are still sent and filled.
        await StandIn.EventuallyAsync(() => fills == 8);
    }

    [Fact]
    public async Task SignedAccountsSendTheCaSignatureAndAFailedSigningSendsNothing()
    {
        using var signed = await SignInAsync("B223456789", "sor2234");
        var filled = NextFill(signed, "B", "TXFL6");
        signed.PlaceOrderDomestic(signed.GetAccounts()[0], SorOrderSide.Buy, "TXFL6", 1, SorOrderType.Market, SorTimeInForce.Ioc, 0);
        // A signed order that went through is expected to show an empty LastMessage on its fill.
        Assert.Equal("", (await filled.Task.WaitAsync(StandIn.Timeout)).LastMessage);

        // For this user signing fails, so the order must stop inside the client.
        using var noCertificate = await SignInAsync("C323456789", "sor3234");
        var error = new TaskCompletionSource<(int, string)>(Async);
        var acks = 0;
        noCertificate.Error = (code, text) => error.TrySetResult((code, text));
        noCertificate.OnRequestAck = (_, code, _) => { if (code == SorFlowControlHandler.OrderMessageCode) Interlocked.Increment(ref acks); };
        noCertificate.PlaceOrderDomestic(noCertificate.GetAccounts()[0], SorOrderSide.Buy, "TXFL6", 1, SorOrderType.Market, SorTimeInForce.Ioc, 0);

        // The failure reaches Error with code 0 and a fixed text prefix, rather than as an
        // exception from PlaceOrderDomestic.
        var (errorCode, errorText) = await error.Task.WaitAsync(StandIn.Timeout);
        Assert.Equal(0, errorCode);
        Assert.StartsWith("下單失敗: ", errorText);
        // The pause gives any acknowledgement time to arrive; none may come, because no order was
        // sent.
        await Task.Delay(300);
        Assert.Equal(0, acks);
    }

    [Fact]
    public async Task QueriesArriveAsBalanceAndPositionMessages()
    {
        using var client = await SignInAsync("E523456789", "sor5234");
        var account = client.GetAccounts()[0];
        // A filled buy of 2 at 22900 gives the queries a position to report.
        var filled = NextFill(client, "B", "TXFL6");
        client.PlaceOrderDomestic(account, SorOrderSide.Buy, "TXFL6", 2, SorOrderType.Limit, SorTimeInForce.Rod, 22900m);
        await filled.Task.WaitAsync(StandIn.Timeout);
        var balance = new TaskCompletionSource<DomesticBalanceMessage>(Async);
        var oversea = new TaskCompletionSource<OverseaBalanceMessage>(Async);
        var position = new TaskCompletionSource<DomesticPositionMessage>(Async);
        var error = new TaskCompletionSource<string>(Async);
        client.DomesticBalanceMessageReceived += (_, m) => balance.TrySetResult(m);
        client.OverseaBalanceMessageReceived += (_, m) => oversea.TrySetResult(m);
        client.DomesticPositionMessageReceived += (_, m) => position.TrySetResult(m);
        client.Error = (_, text) => error.TrySetResult(text);

        // Each request takes the client's QueryId sequence, which numbers requests as the
        // SequenceNumber test below shows.
        client.QueryBalanceDomestic(new QueryBalanceDomesticRequest(client.QueryId).Account(account).CurrencyCode(DomesticCurrencyCode.TWD));
        client.QueryBalanceOversea(new QueryBalanceOverseaRequest(client.QueryId).Account(account).Currency(OverseaCurrency.USD));
        client.QueryPositionDomestic(new QueryPositionDomesticRequest(client.QueryId).Account(account).IsSummary(false));
        // A copy of the account with Number set to zeros is expected to reach Error instead of
        // producing a position message.
        client.QueryPositionDomestic(new QueryPositionDomesticRequest(client.QueryId).Account(account with { Number = "0000000" }));

        var b = await balance.Task.WaitAsync(StandIn.Timeout);
        Assert.Equal((600000m, 40000m, 640000m, 644000m, 494000m), (b.Balance, b.UnrealizedPnlFutures, b.Equity, b.InitialMargins, b.MaintenanceMargins));
        var o = await oversea.Task.WaitAsync(StandIn.Timeout);
        Assert.Equal(("USD", 40000m), (o.Currency, o.UnrealizedPnl));
        var p = await position.Task.WaitAsync(StandIn.Timeout);
        // The position carries the same margins as the balance, 644000 and 494000.
        Assert.Equal(("TXFL6", "B", 2m, 22900m, 644000m, 494000m), (p.Symbol, p.Side, p.Quantity, p.AveragePrice, p.InitialMargins, p.MaintenanceMargins));
        Assert.StartsWith("作業失敗! ", await error.Task.WaitAsync(StandIn.Timeout));
    }

    [Fact]
    public async Task DisposeDeletesTheClientAndItsSession()
    {
        // Not in a using block, because the test disposes it by hand below.
        var first = await SignInAsync("A123456789", "sor1234");
        using var second = new SorClient();
        var refused = new TaskCompletionSource<int>(Async);
        second.Error = (code, _) => refused.TrySetResult(code);
        second.Connect(Address, "FUT", "A123456789", "sor1234");
        // While first holds the user, second's sign-in with the same user is refused with
        // DuplicateSignIn's code.
        Assert.Equal(SorClient.Errors.DuplicateSignIn.Code, await refused.Task.WaitAsync(StandIn.Timeout));

        first.Dispose();
        // A second Dispose must not throw.
        first.Dispose();

        // Once disposal releases the session, second signs in the same user, reusing the client
        // that was refused earlier.
        await SignInAsync("A123456789", "sor1234", second);
        Assert.True(second.IsSessionConnected);
    }

    [Fact]
    public void QueryRequestsKeepTheirKeysAndTheFirstAccount()
    {
        // One sequence is shared by both requests, so their prefixes are numbered 1 and then 2,
        // padded with dashes.
        var sequence = new SequenceNumber();
        var account = new SorAccount("F002000", "9801234", "");
        var other = new SorAccount("F002001", "9809999", "");

        // The second Account call leaves the first account's numbers in place. Fields are
        // separated by the U+0001 control character, and key spelling differs per request: bkno
        // here, Bkno below.
        Assert.Equal("-----1\u0001QBal\u0001bkno=F002000\u0001ivac=9801234\u0001MCODE=TWD",
            new QueryBalanceDomesticRequest(sequence).Account(account).Account(other).CurrencyCode(DomesticCurrencyCode.TWD).BuildRequestMessage());
        // IsSummary(true) is written as QSUM=Y.
        Assert.Equal("-----2\u0001QINV\u0001Bkno=F002000\u0001Ivac=9801234\u0001QSUM=Y",
            new QueryPositionDomesticRequest(sequence).Account(account).IsSummary(true).BuildRequestMessage());
    }

    [Fact]
    public void ConvertersReadEightDigitDatesAndSixDigitTimes()
    {
        // ODATE reads as eight digits of year, month and day; TIME and QTIME read as six digits of
        // hours, minutes and seconds.
        var message = JsonConvert.DeserializeObject<DomesticBalanceMessage>("""{"ODATE":"20261218","TIME":"093005","QTIME":"134500"}""")!;

        Assert.Equal((new DateOnly(2026, 12, 18), new TimeOnly(9, 30, 5), new TimeOnly(13, 45, 0)), (message.QuoteDate, message.QueryTime, message.QuoteTime));
        // A seven-digit date and a thirteenth month both fail with JsonReaderException, while the
        // five-digit time below fails with FormatException.
        Assert.Throws<JsonReaderException>(() => JsonConvert.DeserializeObject<DomesticBalanceMessage>("""{"ODATE":"2026121"}"""));
        Assert.Throws<JsonReaderException>(() => JsonConvert.DeserializeObject<DomesticBalanceMessage>("""{"ODATE":"20261318"}"""));
        Assert.Throws<FormatException>(() => JsonConvert.DeserializeObject<DomesticBalanceMessage>("""{"TIME":"93005"}"""));
    }
}
