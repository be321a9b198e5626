namespace SeldeVia.Sinopac.Api.Sor.Models;

/// <summary>
/// An account the signed-in user may trade. CaDllName and SignAction (the sign-in's sgnact) tell
/// whether and how its orders are signed.
/// </summary>
public sealed record SorAccount(string BrokerId, string Number, string SubAccountNumber,
    string CaDllName = "", int SignAction = 0)
{
    public override string ToString() =>
        string.IsNullOrEmpty(SubAccountNumber) ? $"{BrokerId}-{Number}" : $"{BrokerId}-{Number}-{SubAccountNumber}";
}
