using SeldeVia.SignalTrader.Core.ValueObjects;

namespace SeldeVia.SignalTrader.Core.Abstraction;

/// <summary>
/// Keeps the brokerage sign-in of the user between runs.
/// </summary>
public interface IUserCredentialsRepository
{
    UserCredentials Get();

    void Save(UserCredentials userCredentials);
}
