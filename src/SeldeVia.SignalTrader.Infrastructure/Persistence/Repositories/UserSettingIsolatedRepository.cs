/*
 * Stores user settings as unencrypted JSON in isolated storage, using the same store lookup as the
 * credentials repository. Save overwrites the file with the serialized object. Get reads it back
 * and returns UserSetting.Empty() when the file is absent or holds null JSON.
 */
using SeldeVia.SignalTrader.Core.Abstraction;
using SeldeVia.SignalTrader.Core.ValueObjects;
using SeldeVia.SignalTrader.Infrastructure.IO;
using Newtonsoft.Json;
using System.IO.IsolatedStorage;

namespace SeldeVia.SignalTrader.Infrastructure.Persistence.Repositories
{
    /// <summary>
    /// 透過 C# IsolatedStorage 存放及管理交易者用戶設定的存取庫
    /// </summary>
    public sealed class UserSettingIsolatedRepository : IUserSettingRepository
    {
        /// <summary>
        /// This is a different file name from the credentials file, so the two repositories never
        /// overwrite each other in the shared store.
        /// </summary>
        private const string FilePath = "user-settings.txt";

        public void Save(UserSetting userSetting)
        {
            var isolatedStorageFile = FileHelper.GetIsolatedStorageFile();

            // FileMode.Create truncates, so a shorter JSON payload leaves no trailing bytes from
            // the previous save.
            using (var stream = new IsolatedStorageFileStream(FilePath, FileMode.Create, isolatedStorageFile))
            using (var writer = new StreamWriter(stream))
            {
                writer.Write(JsonConvert.SerializeObject(userSetting));
            }
        }

        public UserSetting Get()
        {
            var isolatedStorageFile = FileHelper.GetIsolatedStorageFile();

            var settingsContent = string.Empty;
            // If no file exists, the content stays empty and deserializes to null.
            if (isolatedStorageFile.FileExists(FilePath))
            {
                using (var stream = new IsolatedStorageFileStream(FilePath, FileMode.Open, isolatedStorageFile))
                using (var reader = new StreamReader(stream))
                {
                    settingsContent = reader.ReadToEnd();
                }
            }

            var result = JsonConvert.DeserializeObject<UserSetting>(settingsContent);
            // Empty() covers both a missing file and a file that contains the literal null.
            return result ?? UserSetting.Empty();
        }
    }
}
