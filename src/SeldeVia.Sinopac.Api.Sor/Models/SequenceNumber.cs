namespace SeldeVia.Sinopac.Api.Sor.Models;

/// <summary>
/// The running id written in front of each request.
/// </summary>
public sealed class SequenceNumber
{
    private long _value;

    public SequenceNumber(long value = 0)
    {
        _value = value;
    }

    public long Value => Interlocked.Read(ref _value);

    /// <summary>
    /// Advances the sequence and gives the new id.
    /// </summary>
    public SequenceNumber Next() => new(Interlocked.Increment(ref _value));

    public string Format() => Value.ToString();

    public override string ToString() => Format();
}
