/*
 * Wraps a native client handle; a zero pointer marks it invalid.
 */
using System.Runtime.CompilerServices;

namespace SeldeVia.Sinopac.Api.Sor;

public readonly struct CSorClient
{
    private readonly nint _pointer;
    public bool IsInvalid => _pointer == nint.Zero;
}
