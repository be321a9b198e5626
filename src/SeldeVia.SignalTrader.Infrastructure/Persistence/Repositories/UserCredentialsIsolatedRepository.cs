/*
 * Stores user credentials as JSON in isolated storage, encrypted with an ASP.NET Core Data
 * Protection protector. Save always writes the protected payload. Get unprotects whatever it reads
 * unless the content starts with '{', so older plain JSON files still load until the next Save
 * overwrites them. A missing file or null JSON yields UserCredentials.Empty().
 */
using SeldeVia.SignalTrader.Core.Abstraction;
using SeldeVia.SignalTrader.Core.ValueObjects;
using SeldeVia.SignalTrader.Infrastructure.IO;
using Microsoft.AspNetCore.DataProtection;
using Newtonsoft.Json;
using System.IO.IsolatedStorage;

namespace SeldeVia.SignalTrader.Infrastructure.Persistence.Repositories
{
    public sealed class UserCredentialsIsolatedRepository : IUserCredentialsRepository
    {
        private const string FilePath = "credentials.txt";

        // 帳密以 Data Protection 加密後存檔，金鑰放在使用者的預設金鑰資料夾 (Windows 上再以 DPAPI 保護)
        private static readonly IDataProtector Protector =
            DataProtectionProvider.Create("SignalTrader").CreateProtector(nameof(UserCredentialsIsolatedRepository));

        public UserCredentials Get()
        {
            using var isolatedStorageFile = FileHelper.GetIsolatedStorageFile();

            var settingsContent = string.Empty;
            // If the file is missing, the content stays empty and deserializes to null, which
            // leads to Empty().
            if (isolatedStorageFile.FileExists(FilePath))
            {
                using (var stream = new IsolatedStorageFileStream(FilePath, FileMode.Open, isolatedStorageFile))
                using (var reader = new StreamReader(stream))
                {
                    settingsContent = reader.ReadToEnd();
                    // 先前以明文 JSON 存的檔案照舊讀取，下次 Save 時加密
                    if (!settingsContent.StartsWith('{'))
                        settingsContent = Protector.Unprotect(settingsContent);
                }
            }

            var result = JsonConvert.DeserializeObject<UserCredentials>(settingsContent);
            return result ?? UserCredentials.Empty();
        }

        public void Save(UserCredentials userCredentials)
        {
            using var isolatedStorageFile = FileHelper.GetIsolatedStorageFile();

            // FileMode.Create truncates an existing file, so each Save replaces the previous
            // contents.
            using (var stream = new IsolatedStorageFileStream(FilePath, FileMode.Create, isolatedStorageFile))
            using (var writer = new StreamWriter(stream))
            {
                writer.Write(Protector.Protect(JsonConvert.SerializeObject(userCredentials)));
            }
        }
    }

}
