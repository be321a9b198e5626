/*
 * Wraps a native client handle; a zero pointer marks it invalid.
 */

namespace SeldeVia.Sinopac.Api.Sor;

public readonly struct CSorClient
{
    private readonly nint _pointer;
    public bool IsInvalid => _pointer == nint.Zero;
}
