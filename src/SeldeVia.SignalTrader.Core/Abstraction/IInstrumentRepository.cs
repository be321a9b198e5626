using SeldeVia.SignalTrader.Core.Entities;

namespace SeldeVia.SignalTrader.Core.Abstraction;

/// <summary>
/// The instruments (symbol mapping) that signals and orders refer to.
/// </summary>
public interface IInstrumentRepository
{
    Task<IEnumerable<Instrument>> GetInstrumentsAsync();
}
