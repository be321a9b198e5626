/*
 * A task result of the native client, the sign-in result among them: named tables, each with
 * properties, fields and records of text values. Every read goes to the native side.
 */
using System.Runtime.InteropServices;

namespace SeldeVia.Sinopac.Api.Sor.Models;

/// <summary>
/// Wraps a native task result by the client handle it was given; every property asks the native
/// library again, so nothing read here is kept.
/// </summary>
public sealed class SorTaskResult
{
    private readonly CSorClient _handle;

    public SorTaskResult(CSorClient handle)
    {
        _handle = handle;
    }

    public string WorkId => SorNative.Text(SorNative.CSorClient_TaskResult_WorkID(_handle));
    public uint TablesCount => SorNative.CSorClient_TaskResult_TablesCount(_handle);

    /// <summary>
    /// Tables run from 0 to TablesCount - 1; the pointer the native side returns is wrapped
    /// unchecked, and IsInvalid tells a zero one.
    /// </summary>
    public SorTable GetTable(uint index) => new(SorNative.CSorClient_TaskResult_IndexTable(_handle, index));

    /// <summary>
    /// A table that the result does not hold is invalid (IsInvalid).
    /// </summary>
    public SorTable GetTable(string name) => new(SorNative.CSorClient_TaskResult_NameTable(_handle, name));
}

/// <summary>
/// One native table pointer, shared by its Properties and Fields, so all three read the same native
/// table.
/// </summary>
public sealed class SorTable
{
    private readonly nint _handle;

    internal SorTable(nint handle)
    {
        _handle = handle;
        Properties = new SorProperties(handle);
        Fields = new SorFields(handle);
    }

    public bool IsInvalid => _handle == nint.Zero;
    public SorProperties Properties { get; }
    public SorFields Fields { get; }
    /// <summary>
    /// A value is read by a record from 0 to RecordsCount - 1 together with a field index taken
    /// from Fields.
    /// </summary>
    public uint RecordsCount => SorNative.CSorClient_Table_RecordsCount(_handle);

    public string RetrieveValue(uint record, uint fieldIndex) =>
        SorNative.Text(SorNative.CSorClient_Table_RetrieveValue(_handle, record, fieldIndex));

    /// <summary>
    /// Uses the index the SorField was created with, the same one passed to GetField.
    /// </summary>
    public string RetrieveValue(uint record, SorField field) => RetrieveValue(record, field.Index);
}

public sealed class SorFields
{
    private readonly nint _table;

    internal SorFields(nint table)
    {
        _table = table;
    }

    public uint Count => SorNative.CSorClient_Fields_Count(_table);

    /// <summary>
    /// uint.MaxValue when the table has no field of that name.
    /// </summary>
    public uint IndexOf(string name) => SorNative.CSorClient_Fields_IndexOf(_table, name);

    /// <summary>
    /// A zero pointer from the native side gives null; the index is kept on the SorField so later
    /// value reads need no name lookup.
    /// </summary>
    public SorField? GetField(uint index)
    {
        var field = SorNative.CSorClient_Fields_IndexField(_table, index);
        return field == nint.Zero ? null : new SorField(field, index);
    }

    public SorField? GetField(string name)
    {
        var index = IndexOf(name);
        // Asks for the field only when IndexOf did not return uint.MaxValue, the no-such-field
        // value.
        return index == uint.MaxValue ? null : GetField(index);
    }
}

public sealed class SorField
{
    internal SorField(nint handle, uint index)
    {
        Properties = new SorProperties(handle);
        Index = index;
    }

    public uint Index { get; }
    public SorProperties Properties { get; }
}

/// <summary>
/// Reads the name and keyed properties of the native pointer it was built with: a table for
/// SorTable.Properties, a field for SorField.Properties.
/// </summary>
public sealed class SorProperties
{
    private readonly nint _owner;

    internal SorProperties(nint owner)
    {
        _owner = owner;
    }

    public string Name => SorNative.Text(SorNative.CSorClient_Properties_Name(_owner));

    public string Get(string key) => SorNative.Text(SorNative.CSorClient_Properties_Get(_owner, key));
}

internal static class SorNative
{
    /// <summary>
    /// Every import below binds to this library, which is loaded when the first of them is called.
    /// </summary>
    private const string Library = "SorApi.dll";

    /// <summary>
    /// A null pointer from the native side becomes an empty string, so callers never get null;
    /// other text is read as UTF-8.
    /// </summary>
    internal static string Text(nint text) => Marshal.PtrToStringUTF8(text) ?? string.Empty;

    [DllImport(Library)] internal static extern nint CSorClient_TaskResult_WorkID(CSorClient result);
    [DllImport(Library)] internal static extern uint CSorClient_TaskResult_TablesCount(CSorClient result);
    [DllImport(Library)] internal static extern nint CSorClient_TaskResult_IndexTable(CSorClient result, uint index);
    /// <summary>
    /// Names go out marshalled as LPStr while text coming back is read as UTF-8, so non-ASCII names
    /// depend on the platform's LPStr encoding.
    /// </summary>
    [DllImport(Library)] internal static extern nint CSorClient_TaskResult_NameTable(CSorClient result, [MarshalAs(UnmanagedType.LPStr)] string name);
    [DllImport(Library)] internal static extern nint CSorClient_Properties_Name(nint owner);
    [DllImport(Library)] internal static extern nint CSorClient_Properties_Get(nint owner, [MarshalAs(UnmanagedType.LPStr)] string key);
    [DllImport(Library)] internal static extern uint CSorClient_Fields_Count(nint table);
    [DllImport(Library)] internal static extern nint CSorClient_Fields_IndexField(nint table, uint index);
    [DllImport(Library)] internal static extern uint CSorClient_Fields_IndexOf(nint table, [MarshalAs(UnmanagedType.LPStr)] string name);
    [DllImport(Library)] internal static extern uint CSorClient_Table_RecordsCount(nint table);
    [DllImport(Library)] internal static extern nint CSorClient_Table_RetrieveValue(nint table, uint record, uint field);
}
