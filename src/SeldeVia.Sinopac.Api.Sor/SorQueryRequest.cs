using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using SeldeVia.Sinopac.Api.Sor.Models;

namespace SeldeVia.Sinopac.Api.Sor;

public record SorQueryRequest
{
    /// <summary>
    /// Keys are compared case-sensitively, so "bkno" and "Bkno" would be separate parameters.
    /// </summary>
    private readonly Dictionary<string, string> _parameters = new();
    protected SorQueryRequest(string taskId, SequenceNumber sequenceNumber)
    {
        _taskId = taskId;
        _sequenceNumber = sequenceNumber;
    }
    /// <summary>
    /// TryAdd keeps the first value for a key and silently ignores later ones, so setting an
    /// account twice keeps the first account.
    /// </summary>
    protected void AddParameter(string key, string value) =>
        _parameters.TryAdd(key, value);
    public readonly uint MessageCode = 128;
    public string BuildRequestMessage() =>
        $"-----{_sequenceNumber.Next().Format()}\u0001{_taskId}\u0001" + string.Join("\u0001", _parameters.Select(parameter => $"{parameter.Key}={parameter.Value}"));
    
    private readonly string _taskId;
    private readonly SequenceNumber _sequenceNumber;

    #region Internal
    public override string? ToString()
    {
        StringBuilder stringBuilder = new StringBuilder();
        stringBuilder.Append("SorQueryRequest");
        stringBuilder.Append(" { ");
        if (PrintMembers(stringBuilder))
        {
            stringBuilder.Append(' ');
        }
        stringBuilder.Append('}');
        return stringBuilder.ToString();
    }
    /// <summary>
    /// Only MessageCode is printed, so ToString gives "SorQueryRequest { MessageCode = 128 }"
    /// whatever the task and parameters; the stack check throws before deep recursion can overflow.
    /// </summary>
    protected virtual bool PrintMembers(StringBuilder builder)
    {
        RuntimeHelpers.EnsureSufficientExecutionStack();
        builder.Append("MessageCode = ");
        builder.Append(MessageCode.ToString());
        return true;
    }
    public override int GetHashCode()
    {
        int hashCode = ((((EqualityComparer<Type>.Default.GetHashCode(this.EqualityContract) * -1521134295 + EqualityComparer<uint>.Default.GetHashCode(this.MessageCode)) * -1521134295 + EqualityComparer<string>.Default.GetHashCode(this._taskId)) * -1521134295 + EqualityComparer<SequenceNumber?>.Default.GetHashCode(this._sequenceNumber)) * -1521134295 + EqualityComparer<Dictionary<string, string>>.Default.GetHashCode(this._parameters));
        return hashCode;
    }
    /// <summary>
    /// The dictionary is compared by reference, so two requests built separately with identical
    /// parameters are unequal, while a copy and its original are equal.
    /// </summary>
    public virtual bool Equals(SorQueryRequest? other)
    {
        bool result;
        if ((object)this != other)
        {
            if (other != null && EqualityContract == other.EqualityContract && EqualityComparer<uint>.Default.Equals(MessageCode, other.MessageCode) && EqualityComparer<string>.Default.Equals(_taskId, other._taskId))
            {
                SequenceNumber? sequenceNumber = _sequenceNumber;
                SequenceNumber? other2 = other._sequenceNumber;
                if (EqualityComparer<SequenceNumber?>.Default.Equals(sequenceNumber, other2) && EqualityComparer<Dictionary<string, string>>.Default.Equals(_parameters, other._parameters))
                {
                    return true;
                }
            }
            result = false;
        }
        else
        {
            result = true;
        }
        return result;
    }
    /// <summary>
    /// The copy shares the original's parameter dictionary and sequence number object, so
    /// parameters added through either record appear in both messages.
    /// </summary>
    protected SorQueryRequest(SorQueryRequest original)
    {
        MessageCode = original.MessageCode;
        _taskId = original._taskId;
        _sequenceNumber = original._sequenceNumber;
        _parameters = original._parameters;
    }
    protected virtual Type EqualityContract => typeof(SorQueryRequest);
    #endregion
}
