using SeldeVia.SignalTrader.Core.Abstraction;
using SeldeVia.SignalTrader.Core.ValueObjects;
using SeldeVia.SignalTrader.Infrastructure.IO;
using Newtonsoft.Json;
using System.IO.IsolatedStorage;

namespace SeldeVia.SignalTrader.Infrastructure.Persistence.Repositories
{
    public sealed class UserCredentialsIsolatedRepository : IUserCredentialsRepository
    {
        private const string FilePath = "credentials.txt";

        public UserCredentials Get()
        {
            var isolatedStorageFile = FileHelper.GetIsolatedStorageFile();

            var settingsContent = string.Empty;
            if (isolatedStorageFile.FileExists(FilePath))
            {
                using (var stream = new IsolatedStorageFileStream(FilePath, FileMode.Open, isolatedStorageFile))
                using (var reader = new StreamReader(stream))
                {
                    settingsContent = reader.ReadToEnd();
                }
            }

            var result = JsonConvert.DeserializeObject<UserCredentials>(settingsContent);
            return result ?? UserCredentials.Empty();
        }

        public void Save(UserCredentials userCredentials)
        {
            var isolatedStorageFile = FileHelper.GetIsolatedStorageFile();

            using (var stream = new IsolatedStorageFileStream(FilePath, FileMode.Create, isolatedStorageFile))
            using (var writer = new StreamWriter(stream))
            {
                writer.Write(JsonConvert.SerializeObject(userCredentials));
            }
        }
    }

}
