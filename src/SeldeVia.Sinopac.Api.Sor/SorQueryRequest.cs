using System;
using System.Collections.Generic;
using System.Linq;
using SeldeVia.Sinopac.Api.Sor.Models;

namespace SeldeVia.Sinopac.Api.Sor;

/// <summary>
/// Only MessageCode is printed, so ToString gives "SorQueryRequest { MessageCode = 128 }"
/// whatever the task and parameters.
/// The parameter dictionary is compared by reference, so two requests built separately with
/// identical parameters are unequal, while a copy and its original are equal.
/// A copy made by a with-expression shares the original's parameter dictionary and sequence
/// number object, so parameters added through either record appear in both messages.
/// </summary>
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
}
