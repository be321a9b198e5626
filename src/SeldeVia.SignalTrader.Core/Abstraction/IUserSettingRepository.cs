using SeldeVia.SignalTrader.Core.ValueObjects;

namespace SeldeVia.SignalTrader.Core.Abstraction;

/// <summary>
/// Keeps what the user typed in between runs.
/// </summary>
public interface IUserSettingRepository
{
    UserSetting Get();

    void Save(UserSetting userSetting);
}
