/*
 * Drives a native gateway client through P/Invoke. The constructor registers managed callbacks and
 * creates the native handle, Connect signs in, and the callbacks then carry everything back. On
 * sign-in the client reads accounts, rate limits and table layouts from the sign-in result, and it
 * asks for earlier order reports; order placement and report parsing later depend on this data.
 * Orders and queries go out as text requests. Task results become JSON rows and typed balance or
 * position events, and report lines update a shared order collection and raise order events. A
 * disconnect clears accounts, orders and tables, so they are rebuilt on the next sign-in.
 */
using System.Collections.Immutable;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text;
using SeldeVia.Sinopac.Api.Sor.Messages;
using SeldeVia.Sinopac.Api.Sor.Models;
using Newtonsoft.Json;

namespace SeldeVia.Sinopac.Api.Sor;

public sealed class SorClient : IDisposable
{
    /// <summary>
    /// Sent to the native side on every Connect, together with Name.
    /// </summary>
    public const string ApiVersion = "1.0.0.0";
    /// <summary>
    /// Passed to the account parser when the sign-in result is read.
    /// </summary>
    private const string CaDllName = "SinoPacSorApiCA.dll";
    /// <summary>
    /// The connection message that tells of a reached server; the sign-on's outcome follows it.
    /// </summary>
    public const string ServerReachedMessage = "OnConnect";

    #region Callback Delegates

    /// <summary>
    /// Native handle passed by ref to every extern call. It is created in the constructor and
    /// deleted by Dispose.
    /// </summary>
    internal CSorClient CSorClient;
    /// <summary>
    /// Holds the callback delegates given to the native create call. Keeping them in this field
    /// keeps them reachable for as long as the client lives.
    /// </summary>
    private readonly CSorClientDelegates _delegates;
    /// <summary>
    /// Built from the native handle. Order placement sends through it, and SetFlowControl gives it
    /// the rate values from sign-in.
    /// </summary>
    private readonly SorFlowControlHandler _flowControlHandler;
    /// <summary>
    /// Filled at sign-in and cleared on disconnect. Report parsing also reads it when it fills
    /// order fields.
    /// </summary>
    private readonly SorAccountCollection _accounts;
    /// <summary>
    /// Orders keyed by their original SOR record id. They are built up from report lines and
    /// cleared on disconnect.
    /// </summary>
    private readonly SorOrderCollection _orders;
    /// <summary>
    /// Order and report table layouts parsed from the sign-in result. Report headers name their
    /// tables, and those names are looked up here.
    /// </summary>
    private readonly TableManager _tableManager;
    /// <summary>
    /// Supplies the id written in front of each order request.
    /// </summary>
    private readonly SequenceNumber _commandId;

    /// <summary>
    /// These are public delegate fields, not events, so any holder can assign or replace them. They
    /// are invoked from the native callbacks below.
    /// </summary>
    public Action? Disconnected;
    /// <summary>
    /// Receives an Errors code or -1 from connection events, or 0 for order and task failures,
    /// together with a message.
    /// </summary>
    public Action<int, string>? Error;
    public OnSorUnknownMessageCodeEvent? OnUnknownMessageCode;
    public OnSorConnection? OnConnection;
    public OnSorConnected? OnConnected;
    public OnSorChangePasswordResultEvent? OnChangePasswordResult;
    public OnSorRequestAckEvent? OnRequestAck;
    public OnSorReportEvent? OnReport;
    public OnSorClientDeleteEvent? OnClientDeleted;

    /// <summary>
    /// Every extern takes the handle by ref, and string arguments are marshalled as ANSI strings.
    /// </summary>
    [DllImport("SorApi.dll")]
    static extern void CSorClient_Connect(
        ref CSorClient cSorClient,
        [MarshalAs(UnmanagedType.LPStr)] string address,
        [MarshalAs(UnmanagedType.LPStr)] string clientName,
        [MarshalAs(UnmanagedType.LPStr)] string apiVersion,
        [MarshalAs(UnmanagedType.LPStr)] string systemId,
        [MarshalAs(UnmanagedType.LPStr)] string userId,
        [MarshalAs(UnmanagedType.LPStr)] string password);

    [DllImport("SorApi.dll")]
    static extern void CSorClient_Disconnect(ref CSorClient cSorClient);

    [DllImport("SorApi.dll", EntryPoint = "CSorClient_Create_OnMessageLoop")]
    static extern CSorClient CreateCSorClientOnMessageLoop(ref CSorClientDelegates delegates, nint userData);

    [DllImport("SorApi.dll", EntryPoint = "CSorClient_Create")]
    static extern CSorClient CreateCSorClient(ref CSorClientDelegates delegates, nint userData);

    [DllImport("SorApi.dll", EntryPoint = "CSorClient_Delete")]
    static extern void DisposeCSorClient(ref CSorClient cSorClient);

    [DllImport("SorApi.dll", EntryPoint = "CSorClient_State")]
    static extern SorClientState GetState(ref CSorClient cSorClient);

    [DllImport("SorApi.dll", EntryPoint = "CSorClient_IsSessionConnected")]
    [return: MarshalAs(UnmanagedType.I1)]
    static extern bool IsSorClientSessionConnected(ref CSorClient cSorClient);

    /// <summary>
    /// Returns the sign-in result as a handle, which SignInResult wraps.
    /// </summary>
    [DllImport("SorApi.dll", EntryPoint = "CSorClient_SgnResult")]
    static extern CSorClient GetSignInResult(ref CSorClient cSorClient);

    [DllImport("SorApi.dll", EntryPoint = "CSorClient_ChgPass")]
    [return: MarshalAs(UnmanagedType.I1)]
    static extern bool ChangeUserPassword(
        ref CSorClient cSorClient,
        [MarshalAs(UnmanagedType.LPStr)] string user,
        [MarshalAs(UnmanagedType.LPStr)] string password,
        [MarshalAs(UnmanagedType.LPStr)] string newPassword);

    [DllImport("SorApi.dll", EntryPoint = "CSorClient_SendSorRequest")]
    [return: MarshalAs(UnmanagedType.I1)]
    internal static extern bool SendSorRequest(
        ref CSorClient cli,
        uint msgCode,
        [MarshalAs(UnmanagedType.LPStr)] string reqCtx,
        uint reqLen);

    public SequenceNumber QueryId { get; private set; }

    public string Name { get; private set; }
    /// <summary>
    /// State, IsSessionConnected and SignInResult query the native side on every read. SignInResult
    /// also builds a fresh wrapper each time.
    /// </summary>
    public SorClientState State => GetState(ref CSorClient);
    public bool IsSessionConnected => IsSorClientSessionConnected(ref CSorClient);
    public SorTaskResult SignInResult => new(GetSignInResult(ref CSorClient));

    #endregion

    #region Public Methods

    /// <summary>
    /// The delegates must be assigned before the native create call, because that call receives
    /// them. userData is always zero, and the handlers ignore it. The flow-control handler is built
    /// only after creation, because it needs the handle. isEventOnMessageLoop only chooses which
    /// native create entry point is used.
    /// </summary>
    public SorClient(string name = "SeldeVia.Sinopac", bool isEventOnMessageLoop = false)
    {
        _delegates.OnSorUnknownMessageCode = HandleUnknownMessageCodeEvent;
        _delegates.OnSorConnection = HandleSorConnectionEvent;
        _delegates.OnSorConnected = HandleSorConnectedEvent;
        _delegates.OnSorTaskResult = HandleSorTaskResultEvent;
        _delegates.OnSorChangePasswordResult = HandleSorChangePasswordResultEvent;
        _delegates.OnSorRequestAckCallback = HandleSorRequestAckEvent;
        _delegates.OnSorReport = HandleSorReportEvent;
        _delegates.OnSorClientDeletedDelegate = HandleSorClientDeletedEvent;
        
        CSorClient = isEventOnMessageLoop
            ? CreateCSorClientOnMessageLoop(ref _delegates, nint.Zero)
            : CreateCSorClient(ref _delegates, nint.Zero);

        _flowControlHandler = new(CSorClient);
        _accounts = new();
        _orders = new();
        _tableManager = new();
        QueryId = new();
        _commandId = new SequenceNumber();

        Name = name;
    }

    /// <summary>
    /// Returns an immutable copy, so a later sign-in or disconnect does not change a list already
    /// handed out.
    /// </summary>
    public IReadOnlyList<SorAccount> GetAccounts()
    {
        return _accounts.Values.ToImmutableList();
    }

    /// <summary>
    /// Deletes the native client through its handle.
    /// </summary>
    public void Dispose()
    {
        DisposeCSorClient(ref CSorClient);
    }

    /// <summary>
    /// Only starts the connection. Sign-in success arrives later through HandleSorConnectedEvent,
    /// and failures arrive through HandleSorConnectionEvent.
    /// </summary>
    public void Connect(string address, string systemId, string userId, string password)
    {
        CSorClient_Connect(ref CSorClient, address, Name, ApiVersion, systemId, userId, password);
    }
    
    public void Disconnect()
    {
        CSorClient_Disconnect(ref CSorClient);
    }

    /// <summary>
    /// The return value comes from the native call, and the outcome arrives later through
    /// OnChangePasswordResult.
    /// </summary>
    public bool ChangePassword(string user, string password, string newPassword)
    {
        return ChangeUserPassword(ref CSorClient, user, password, newPassword);
    }

    /// <summary>
    /// 設定流量控制
    /// </summary>
    // 需從登入回報訊息給的流量參數值，用以設定流量控制檢查，建立合法之命令頻率設定；
    // 其中ORate與 ORateMS由從User SignOn回覆之訊息中解析出來；
    // 其他參數則以SinoPac的內部共同參數為主。
    private void SetFlowControl()
    {
        // Reads record 0 of the FlowCtrl table from the sign-in result, so this must run after
        // sign-in.
        var flowCTRL = SignInResult.GetTable("FlowCtrl");
        uint fcORate = 0;
        uint fcORateMS = 0;
        var fcORateStr = string.Empty;
        var fcORateMSStr = string.Empty;

        var fieldORate = flowCTRL.Fields.GetField("ORate");
        var fieldORateMS = flowCTRL.Fields.GetField("ORateMS");

        if (fieldORate != null)
            fcORateStr = flowCTRL.RetrieveValue(0, fieldORate);

        if (fieldORateMS != null)
            fcORateMSStr = flowCTRL.RetrieveValue(0, fieldORateMS);

        // Both values must be present and non-empty, or both stay 0. A value that fails to parse
        // is also 0: ORate "10" with ORateMS "x" gives (10, 0).
        if (!string.IsNullOrEmpty(fcORateStr) && !string.IsNullOrEmpty(fcORateMSStr))
        {
            uint.TryParse(fcORateStr, out fcORate);
            uint.TryParse(fcORateMSStr, out fcORateMS);
        }

        _flowControlHandler.SetFlowControl(fcORate, fcORateMS);
    }

    /// <summary>
    /// 國內證券下單
    /// </summary>
    public void PlaceOrderDomestic(
        SorAccount account,
        SorOrderSide side,
        string symbol,
        int quantity,
        SorOrderType orderType,
        SorTimeInForce timeInForce,
        decimal price,
        SorPositionType positionType = SorPositionType.Auto)
    {
        // The request layout comes from the REQ:TwfNew table of the sign-in result, so this needs
        // a completed sign-in. The table's ID property is passed along as the request id.
        var reqTable = SignInResult.GetTable("REQ:TwfNew");
        var reqId = reqTable.Properties.Get("ID");
        // One slot per table field, filled by the field's position. Slots not set below stay null.
        var args = new string[reqTable.Fields.Count];
        {
            args[reqTable.Fields.IndexOf("BrkNo")] = account.BrokerId;
            args[reqTable.Fields.IndexOf("IvacNo")] = account.Number;
            args[reqTable.Fields.IndexOf("SubacNo")] = account.SubAccountNumber;
            args[reqTable.Fields.IndexOf("Side")] = side.Abbreviation();
            args[reqTable.Fields.IndexOf("Symbol")] = symbol;
            args[reqTable.Fields.IndexOf("Qty")] = quantity.ToString();
            args[reqTable.Fields.IndexOf("PriType")] = orderType.Abbreviation();
            args[reqTable.Fields.IndexOf("TIF")] = timeInForce.Abbreviation();
            args[reqTable.Fields.IndexOf("Price")] = price.ToString(CultureInfo.InvariantCulture);
            args[reqTable.Fields.IndexOf("PosEff")] = positionType.Abbreviation();
        }

        // Joins the slots into one request, using the account and the position of the DigSgn
        // field. A non-null error message means no request was built.
        var request = OrderTable.MakeRequestString(
            args,
            reqId,
            account,
            reqTable.Fields.IndexOf("DigSgn"),
            out var resultErrMsg);

        if (resultErrMsg == null)
        {
            // Number of copies to send; each copy takes its own command id.
            var sendCount = 1;
            // Value before sending. It is compared with Value afterwards to log either one id or a
            // range.
            var preCommandId = _commandId.Value;
            if (sendCount <= 0)
            {
                return;
            }

            // Each copy is its command id followed by the request text, with copies separated by
            // newlines, all after one leading dash prefix.
            var formatStr = "-----";
            for (uint j = 0; j < sendCount; j++)
            {
                formatStr += string.Format(j == 0 ? "{0}{1}" : "\n{0}{1}", _commandId.Next(), request);
            }

            // Goes through the flow-control handler rather than straight to SendRequest.
            _flowControlHandler.SendRequests(formatStr);
            var newCommandId = _commandId.Value;

            if (newCommandId - preCommandId == 1)
            {
                Console.WriteLine("送出Request {0}", newCommandId);
            }
            else if (newCommandId - preCommandId >= 1)
            {
                Console.WriteLine("送出Request {0} - {1}", preCommandId + 1, newCommandId);
            }
        }
        else
        {
            // A request that could not be built goes to Error with code 0, and nothing is sent.
            Error?.Invoke(0, "下單失敗: " + resultErrMsg);
        }
    }

    /// <summary>
    /// 國外證券或期貨下單
    /// </summary>
    public void PlaceOrderOversea(
        SorAccount account,
        SorOrderSide side,
        string symbol,
        int quantity,
        SorOrderType orderType,
        SorTimeInForce timeInForce,
        decimal price,
        SorPositionType positionType = SorPositionType.Auto)
    {
        // Uses the same REQ:TwfNew layout and the same fields as PlaceOrderDomestic, and every
        // step below matches that method one for one.
        var reqTable = SignInResult.GetTable("REQ:TwfNew");
        var reqId = reqTable.Properties.Get("ID");
        var args = new string[reqTable.Fields.Count];
        {
            args[reqTable.Fields.IndexOf("BrkNo")] = account.BrokerId;
            args[reqTable.Fields.IndexOf("IvacNo")] = account.Number;
            args[reqTable.Fields.IndexOf("SubacNo")] = account.SubAccountNumber;
            args[reqTable.Fields.IndexOf("Side")] = side.Abbreviation();
            args[reqTable.Fields.IndexOf("Symbol")] = symbol;
            args[reqTable.Fields.IndexOf("Qty")] = quantity.ToString();
            args[reqTable.Fields.IndexOf("PriType")] = orderType.Abbreviation();
            args[reqTable.Fields.IndexOf("TIF")] = timeInForce.Abbreviation();
            args[reqTable.Fields.IndexOf("Price")] = price.ToString(CultureInfo.InvariantCulture);
            args[reqTable.Fields.IndexOf("PosEff")] = positionType.Abbreviation();
        }

        var request = OrderTable.MakeRequestString(
            args,
            reqId,
            account,
            reqTable.Fields.IndexOf("DigSgn"),
            out var resultErrMsg);

        if (resultErrMsg == null)
        {
            var sendCount = 1;
            var preCommandId = _commandId.Value;
            if (sendCount <= 0)
            {
                return;
            }

            var formatStr = "-----";
            for (uint j = 0; j < sendCount; j++)
            {
                formatStr += string.Format(j == 0 ? "{0}{1}" : "\n{0}{1}", _commandId.Next(), request);
            }

            // Sent through the flow-control handler, as for domestic orders.
            _flowControlHandler.SendRequests(formatStr);
            var newCommandId = _commandId.Value;

            if (newCommandId - preCommandId == 1)
            {
                Console.WriteLine("送出Request {0}", newCommandId);
            }
            else if (newCommandId - preCommandId >= 1)
            {
                Console.WriteLine("送出Request {0} - {1}", preCommandId + 1, newCommandId);
            }
        }
        else
        {
            // Build failures are reported with code 0 and nothing is sent.
            Error?.Invoke(0, "下單失敗: " + resultErrMsg);
        }
    }
    #endregion

    #region Error Definitions

    /// <summary>
    /// Code and message pairs returned by ResolveErrorMessage. The numbers 10061, 20003 and 20004
    /// are also the substrings it searches for.
    /// </summary>
    public static class Errors
    {
        public static (int ErrorCode, string Message) HeartbeatTimeout = (1, "連線超時。");

        public static (int Code, string Message) UnknownServer = (2, "未知的服務器。");

        public static (int Code, string Message) DuplicateSignIn = (3, "重複登入");

        public static (int Code, string Message) ConnectionRefused = (10061, "無法連線，因為目標電腦拒絕連線。");

        public static (int Code, string Message) InvalidCredentials = (20003, "帳戶暫停使用或未開立完成，請洽所屬業務人員。");

        public static (int Code, string Message) IncorrectPassword = (20004, "密碼錯誤，累計三次將會鎖定帳號。");
    }

    /// <summary>
    /// Checks substrings in a fixed order and returns the first match. For example, a message
    /// containing "20004" gives IncorrectPassword. With no match it returns -1 and the message
    /// unchanged.
    /// </summary>
    private static (int ErrorCode, string Message) ResolveErrorMessage(string errorMessage)
    {
        if (errorMessage.Contains("Heartbeat timeout"))
        {
            return Errors.HeartbeatTimeout;
        }

        if (errorMessage.Contains("Unknown server"))
        {
            return Errors.UnknownServer;
        }

        if (errorMessage.Contains("10061"))
        {
            return Errors.ConnectionRefused;
        }

        if (errorMessage.Contains("20003"))
        {
            return Errors.InvalidCredentials;
        }

        if (errorMessage.Contains("20004"))
        {
            return Errors.IncorrectPassword;
        }

        if (errorMessage.Contains("Dup signon"))
        {
            return Errors.DuplicateSignIn;
        }

        return (-1, errorMessage);
    }
    #endregion

    #region SorClient Events

    /// <summary>
    /// The first three are raised from task results and OrderMessageReceived from report lines,
    /// inside the native callback that delivered them.
    /// </summary>
    public event EventHandler<DomesticBalanceMessage>? DomesticBalanceMessageReceived;
    public event EventHandler<OverseaBalanceMessage>? OverseaBalanceMessageReceived;
    public event EventHandler<DomesticPositionMessage>? DomesticPositionMessageReceived;
    public event EventHandler<OrderMessage>? OrderMessageReceived;

    #endregion

    #region SOR Callbacks
    /// <summary>
    /// Sor連線過程事件處理 
    /// </summary>
    // Sor連線過程事件處理 (建立連線、SignOn、 異常處理等…)，此事件會於連線中狀態改變時被呼叫。
    // 連線成功 MessageString 等於 "OnConnect"，
    // 連線失敗請依MessageString，作連線錯誤處理，
    // 連線中斷 MessageString 等於 "OnDisconnect"。
    private void HandleSorConnectionEvent(ref CSorClient sender, nint userData, string errorMessage)
    {
        // An empty message carries nothing and raises no event.
        if (string.IsNullOrEmpty(errorMessage))
        {
            return;
        }

        // A disconnect clears the cached accounts, orders and table layouts, since they came from
        // the last sign-in. It raises Disconnected but not OnConnection.
        if (errorMessage.Contains("Disconnect()"))
        {
            _accounts.Clear();
            _orders.Clear();
            _tableManager.Clear();
            Disconnected?.Invoke();
            return;
        }

        // Known substrings map to their Errors entry. Anything else but ServerReachedMessage gets
        // code -1 and the raw text behind a prefix.
        var (errCode, message) = ResolveErrorMessage(errorMessage);
        if (errCode >= 0)
            Error?.Invoke(errCode, message);
        else if (errorMessage != ServerReachedMessage)
            Error?.Invoke(errCode, "未定義的錯誤訊息: " + errorMessage);

        // Raised with the raw text for every non-empty message that is not a disconnect.
        OnConnection?.Invoke(this, errorMessage);
    }

    /// <summary>
    /// 登入成功之事件
    /// </summary>
    // 登入成功之事件，此時才可進行後續之作業，如送出委託等…。
    // 可以先把自己的可用帳號記下來，不必再每一次下單都要求該程式使用者輸入帳號。
    // 若業務員帳號屬於前台作業且有分行，下單時post REQ時分行欄位會強制覆蓋為業務員自己的分行，其他欄位依照輸入的值進行。
    // 若業務員帳號屬於後台作業，業務員可下分行編號的BrkNo，代表可為其他分行所屬客戶下單，除非此處有回該帳號的分行編號，否則不允許代客下單。
    // 此時如有代客下單的需求，程式應自行紀錄該帳號分行清單，於User Interface開放客戶端選擇帳號分行，帳號狀態屬於俱樂部者亦然。
    // 可登入的帳號清單，帳號狀態如果為俱樂部或服務停止者，不允許透過SorApi進行委託(但可代其他俱樂部帳號下單)，其他帳號則不受限制。
    private void HandleSorConnectedEvent(ref CSorClient sender, nint userData)
    {
        // Falls back to the mod table when head is invalid. The same fallback picks Accs or
        // records below.
        var head = SignInResult.GetTable("head").IsInvalid
            ? SignInResult.GetTable("mod")
            : SignInResult.GetTable("head");
        var fieldSorAct = head.Fields.GetField("sgnact");
        var sorAct = 0;
        // sgnact stays 0 when the field is missing or does not parse. The value goes to the
        // account parser.
        if (fieldSorAct != null)
        {
            var str = head.RetrieveValue(0, fieldSorAct);
            int.TryParse(str, out sorAct);
        }

        // 可用帳號清單
        var accListTab = SignInResult.GetTable("Accs").IsInvalid
            ? SignInResult.GetTable("records")
            : SignInResult.GetTable("Accs");
        // Parses the accounts using the CA library name and the sgnact value read above.
        _accounts.ParseFromSorTable(accListTab, CaDllName, sorAct);
        _accounts.Values.ForEach(account => { Console.WriteLine($"可用帳戶: {account}"); });

        // Flow control and table layouts are set before reports are requested. Report lines are
        // matched against _tableManager, and rows whose order table is unknown are skipped.
        SetFlowControl();
        _tableManager.ParseSignInResult(SignInResult);

        // 當登入成功後，API將會自動送出[COMMAND CODE]=0x83之委託回報要求，來接收之前下單帳戶的後台之委託回報。
        SendRequest(0x83, "-----1\u0001D");
        
        // Raised only after accounts, flow control and table layouts are filled, so handlers see
        // them ready.
        OnConnected?.Invoke(this);
    }

    /// <summary>
    /// 作業結果事件處理
    /// </summary>
    // 作業結果事件處理 (作業結果、權益數、國內證券庫存、國外證券庫存、國外期貨庫存等...)。
    private void HandleSorTaskResultEvent(ref CSorClient sender, nint userData, ref CSorClient cSorClient)
    {
        // Wraps the result handle passed to this callback, not the client's own SignInResult.
        var sorTaskResult = new SorTaskResult(cSorClient);
        
        var sb = new StringBuilder();
        sb.AppendLine($"\nOnSorTaskResult(作業結果分析): WorkID={sorTaskResult.WorkId} , TablesCount:{sorTaskResult.TablesCount}");
        for (uint i = 0; i < sorTaskResult.TablesCount; i++)
        {
            var table = sorTaskResult.GetTable(i);
            var tableName = table.Properties.Name;
            // A single table with one field, one record and an ErrMsg field counts as a failure.
            // Its message goes to Error with code 0 and the loop stops.
            if (sorTaskResult.TablesCount == 1 && table.Fields.Count == 1 && table.RecordsCount == 1 &&
                table.Fields.IndexOf("ErrMsg") != uint.MaxValue)
            {
                var errorMessage = table.RetrieveValue(0, 0);
                sb.Append("  作業失敗! " + errorMessage);
                Error?.Invoke(0, "作業失敗! " + errorMessage);
                break;
            }

            sb.AppendLine($"  TableName={tableName}, FieldCount={table.Fields.Count}, RecordCount={table.RecordsCount}");

            if (table.Fields.Count > 0 && table.RecordsCount > 0)
            {
                for (uint j = 0; j < table.RecordsCount; j++)
                {
                    // One dictionary per record, mapping field name to value. A repeated field
                    // name keeps the later value.
                    var row = new Dictionary<string, object>();
                    for (uint k = 0; k < table.Fields.Count; k++)
                    {
                        var field = table.Fields.GetField(k);
                        if (field != null)
                        {
                            var fieldName = field.Properties.Name;
                            var fieldValue = table.RetrieveValue(j, k);
                            row[fieldName] = fieldValue;
                        }
                    }

                    var rowJson = JsonConvert.SerializeObject(row);
                    // The task id comes from the last field of the last record, so it is the same
                    // for every row of the table. If that cell is QBal, every row is deserialized
                    // as DomesticBalanceMessage.
                    var taskId = table.RetrieveValue(table.RecordsCount - 1, table.Fields.Count - 1);
                    switch (taskId)
                    {
                        case "QBal":
                        {
                            HandleDomesticBalanceMessage(rowJson);
                            break;
                        }
                        case "QBalF":
                        {
                            HandleOverseaBalanceMessage(rowJson);
                            break;
                        }
                        case "QINV":
                        {
                            HandleDomesticPositionMessage(rowJson);
                            break;
                        }
                        default:
                        {
                            // Unknown task ids are only logged.
                            Console.WriteLine($"Unhandled task result. TaskID={taskId}. Result={rowJson}");
                            break;
                        }
                    }
                }
            }
        }

        Console.WriteLine(sb);
    }

    /// <summary>
    /// 作業完成之通知
    /// </summary>
    // 作業完成之通知 (修改密碼、下單、改價、減量、刪除、送[20P]…等之交易作業完成之通知(之後之回報則另外由Report之Callback函數進行訊息通知)。
    private void HandleSorRequestAckEvent(ref CSorClient sender, nint userData, uint messageCode, string result)
    {
        // Codes 0x80 to 0x84 are only logged here. Every code, including unlisted ones, reaches
        // OnRequestAck.
        switch (messageCode)
        {
            case 0x80:
                Console.WriteLine($"\nHandleSorRequestAckEvent => MessageCode=0x80, Result={result}");
                break;
            case SorFlowControlHandler.OrderMessageCode:
                Console.WriteLine($"\nHandleSorRequestAckEvent => MessageCode=0x81, Result={result}");
                break;
            case 0x83:
            {
                // A 0x83 result that is non-empty and does not start with "ev" is also logged as a
                // recovery line.
                if (!string.IsNullOrEmpty(result) && !result.StartsWith("ev"))
                {
                    Console.WriteLine("\nRecover. " + result);
                }

                Console.WriteLine($"\nHandleSorRequestAckEvent => MessageCode=0x83, Result={result}");
                break;
            }
            case 0x84:
                Console.WriteLine($"\nHandleSorRequestAckEvent => MessageCode=0x84, Result={result}");
                break;
        }
        
        OnRequestAck?.Invoke(this, messageCode, result);
    }

    /// <summary>
    /// 回報訊息(成功or失敗)通知
    /// </summary>
    // 回報訊息(成功or失敗)通知。
    // 目前可能回報的單子有：證券現股、國內期貨、選擇權、國外證券與國外期貨等。
    private void HandleSorReportEvent(ref CSorClient sender, nint userData, string result)
    {
        // The result holds pairs of lines: a header that names tables, then the data row. Each
        // pass reads both lines, so p advances twice per pass; a last line without its pair, such as
        // the empty one after a final newline, is skipped.
        var reportLines = result.Split('\n');
        var reportLineCount = reportLines.Length;
        // The current order is carried across pairs, so a following deal-detail pair can attach to
        // it.
        SorOrder? currentOrder = null;
        for (int p = 0; p + 1 < reportLineCount; p++)
        {
            // Header fields are split on the 0x01 character. The first names the order table, and
            // the second, if present, names the report table.
            var headerFields = reportLines[p++].Split('\x1');
            var rowFields = reportLines[p].Split('\x1');
            
            var ordTable = _tableManager.GetOrderTable(headerFields[0]);
            if (ordTable == null)
            {
                // An empty order-table name right after a known order adds a deal detail to that
                // order. Any other unknown name resets the current order, so detail lines after it
                // are skipped.
                if (headerFields[0].Length == 0 && currentOrder != null)
                {
                    // Sorpage
                    currentOrder.AddDealDetail(rowFields);
                    continue;
                }

                currentOrder = null;
                continue;
            }

            // A header with only an order table creates an order from the row when an original SOR
            // record id is found. No event is raised for it.
            if (headerFields.Length <= 1)
            {
                var orderSorRid = ordTable.GetOrgSorRID(rowFields);
                if (orderSorRid != null)
                {
                    currentOrder = _orders.AddSorOrd(ordTable, orderSorRid, rowFields, _accounts);
                }

                continue;
            }

            // Unknown report tables and rows without an original SOR record id are skipped.
            var repTable = _tableManager.RptTable(headerFields[1]);
            if (repTable == null)
            {
                continue;
            }

            var reportSorRid = repTable.GetOrgSorRID(rowFields);
            if (reportSorRid == null)
            {
                continue;
            }

            // A report for an order not yet seen creates an empty order under that id, so its
            // fields come only from the report.
            currentOrder = _orders.SorOrdAtKey(reportSorRid);
            if (currentOrder == null)
            {
                currentOrder = _orders.AddSorOrd(ordTable, reportSorRid);
            }

            // Report fields are applied before the message is built, so the message carries the
            // merged state of the order.
            currentOrder.SetReportFields(repTable, rowFields, _accounts);
            // OrderSt must hold an integer, because int.Parse throws otherwise.
            var orderMessage = new OrderMessage
            {
                OriginalSorRID = currentOrder["OrgSorRID"],
                OriginalClientOrderId = currentOrder["OrgClOrdID"],
                OrgSesName = currentOrder["OrgSesName"],
                OrgFromUID = currentOrder["OrgFromUID"],
                OrgUser = currentOrder["OrgUser"],
                OrgSrc = currentOrder["OrgSrc"],
                OrgUsrDef = currentOrder["OrgUsrDef"],
                OrgSalesNo = currentOrder["OrgSalesNo"],
                BrkNo = currentOrder["BrkNo"],
                IvacNo = currentOrder["IvacNo"],
                SubacNo = currentOrder["SubacNo"],
                Side = currentOrder["Side"],
                Symbol = currentOrder["Symbol"],
                OrdNo = currentOrder["OrdNo"],
                OrgTIF = currentOrder["OrgTIF"],
                TIF = currentOrder["TIF"],
                OrgPriType = currentOrder["OrgPriType"],
                PriType = currentOrder["PriType"],
                OrgPri = currentOrder["OrgPri"],
                Pri = currentOrder["Pri"],
                OrgQty = currentOrder["OrgQty"],
                DealQty = currentOrder["DealQty"],
                DealPri = currentOrder["DealPri"],
                OrgPosEff = currentOrder["OrgPosEff"],
                PosEff = currentOrder["PosEff"],
                LeavesQty = currentOrder["LeavesQty"],
                CumQty = currentOrder["CumQty"],
                CumAmt = currentOrder["CumAmt"],
                CumAmtLeg1 = currentOrder["CumAmtLeg1"],
                CumAmtLeg2 = currentOrder["CumAmtLeg2"],
                TrxHHMMSSsss = currentOrder["TrxHHMMSSsss"],
                LastDealHHMMSSsss = currentOrder["LastDealHHMMSSsss"],
                OrderStatus = int.Parse(currentOrder["OrderSt"]),
                LastMessage = currentOrder["LastMessage"]
            };

            // Raised once for each report pair that reaches this point.
            OrderMessageReceived?.Invoke(this, orderMessage);
        }

        OnReport?.Invoke(this, result);
    }

    /// <summary>
    /// 修改密碼處理結果通知
    /// </summary>
    // 修改密碼處理結果通知。
    private void HandleSorChangePasswordResultEvent(ref CSorClient sender, nint userData, string user, string result)
    {
        OnChangePasswordResult?.Invoke(this, user, result);
    }

    /// <summary>
    /// 收到一個無法認知的「訊息碼」
    /// </summary>
    // 收到一個無法認知的「訊息碼」
    private void HandleUnknownMessageCodeEvent(ref CSorClient sender, nint userData, uint messageCode, nint pkPtr,
        uint pksz)
    {
        // Passes the raw packet pointer and size on without reading them.
        OnUnknownMessageCode?.Invoke(this, messageCode, pkPtr, pksz);
    }
    
    private void HandleSorClientDeletedEvent(ref CSorClient sender, nint userData)
    {
        OnClientDeleted?.Invoke(this);
    }
    #endregion
    
    #region Message Handlers

    /// <summary>
    /// Each handler deserializes one row's JSON, matched by field names, and raises its event only
    /// when the result is non-null.
    /// </summary>
    private void HandleDomesticBalanceMessage(string message)
    {
        var messageObject = JsonConvert.DeserializeObject<DomesticBalanceMessage>(message);
        if (messageObject != null)
        {
            DomesticBalanceMessageReceived?.Invoke(this, messageObject);
        }
    }

    private void HandleOverseaBalanceMessage(string message)
    {
        var messageObject = JsonConvert.DeserializeObject<OverseaBalanceMessage>(message);
        if (messageObject != null)
        {
            OverseaBalanceMessageReceived?.Invoke(this, messageObject);
        }
    }

    private void HandleDomesticPositionMessage(string message)
    {
        var messageObject = JsonConvert.DeserializeObject<DomesticPositionMessage>(message);
        if (messageObject != null)
        {
            DomesticPositionMessageReceived?.Invoke(this, messageObject);
        }
    }
    #endregion

    #region Queries

    /// <summary>
    /// Queries are sent straight through SendRequest, not through the flow-control handler. Results
    /// come back later through HandleSorTaskResultEvent.
    /// </summary>
    public void QueryBalanceDomestic(QueryBalanceDomesticRequest request)
    {
        SendRequest(request);
    }

    public void QueryBalanceOversea(QueryBalanceOverseaRequest request)
    {
        SendRequest(request);
    }

    public void QueryPositionDomestic(QueryPositionDomesticRequest request)
    {
        SendRequest(request);
    }

    /// <summary>
    /// The request object supplies both the message code and the message text.
    /// </summary>
    private bool SendRequest(SorQueryRequest request)
    {
        return SendRequest(request.MessageCode, request.BuildRequestMessage());
    }

    /// <summary>
    /// 送出Sor請求訊息封包到Sor主機
    /// </summary>
    // 1、此函數支援非同步I/O.并且不能有重入動作，如第二次沒有接收到第一次的submit結果，不可再次要求，否則會回傳錯誤。
    // 2、CSorClient處於非連線狀態，則不作用。
    // 3、送出封包函數內容定義(長度與型態是C#長度與型態)，函數內攝取(Copy)到內存，外部處理時不用理會內存是否free。
    // 4、未實現BeginEnqueue()之功能。
    // 5、單購與贖回請送相同的委託，並可透過SosOption欄位來區分。
    public bool SendRequest(uint messageCode, string requestMessage)
    {
        // Returns what the native send call reports. The length passed is the string's character
        // count.
        Console.WriteLine($"SorClient.SendRequest(messageCode: {messageCode}, requestMessage: {requestMessage})\n");
        return SendSorRequest(ref CSorClient, messageCode, requestMessage, (uint)requestMessage.Length);
    }
    #endregion
}
