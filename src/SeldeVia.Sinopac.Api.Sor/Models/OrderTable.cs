using System.Reflection;
using System.Runtime.InteropServices;

namespace SeldeVia.Sinopac.Api.Sor.Models;

/// <summary>
/// The layout of an order row; also builds the text of an order request.
/// </summary>
public sealed class OrderTable : SorRowLayout
{
    public const string CaSignExport = "CA_Sign";

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate int CaSign([MarshalAs(UnmanagedType.LPStr)] string account,
        [MarshalAs(UnmanagedType.LPStr)] string data, byte[] signature, int size);

    public OrderTable(string name, IReadOnlyList<string> fieldNames) : base(name, fieldNames)
    {
    }

    /// <summary>
    /// The text that follows the command id: the request id, then one value a field of the request
    /// layout, each behind \u0001. Where the account's sgnact asks for signed orders, the DigSgn slot
    /// gets the CA library's signature over the request with that slot empty. A CA library that
    /// can't be loaded, or that refuses, gives the error, and no request.
    /// </summary>
    public static string MakeRequestString(string?[] args, string reqId, SorAccount account, uint digSgnIndex,
        out string? error)
    {
        error = null;
        string Join() => $"\u0001{reqId}\u0001" + string.Join("\u0001", args.Select(arg => arg ?? string.Empty));
        if (account.SignAction == 0)
            return Join();

        if (digSgnIndex >= args.Length)
        {
            error = "委託格式沒有簽章欄位";
            return string.Empty;
        }

        args[digSgnIndex] = null;
        if (!NativeLibrary.TryLoad(account.CaDllName, Assembly.GetExecutingAssembly(), null, out var library) ||
            !NativeLibrary.TryGetExport(library, CaSignExport, out var export))
        {
            error = $"無法載入憑證元件 {account.CaDllName}";
            return string.Empty;
        }

        var signature = new byte[256];
        var result = Marshal.GetDelegateForFunctionPointer<CaSign>(export)(account.Number, Join(), signature, signature.Length);
        if (result != 0)
        {
            error = $"憑證簽章失敗 ({result})";
            return string.Empty;
        }

        args[digSgnIndex] = System.Text.Encoding.ASCII.GetString(signature).TrimEnd('\0');
        return Join();
    }
}
