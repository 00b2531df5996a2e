// Stand-in for the Android device id: Settings.Secure.GetString(resolver, AndroidId) gives a
// stable 16-hex-digit id of this machine, taken from /etc/machine-id, else generated once and
// kept in the phone folder (setting TCG_PHONE_DIR, default the temp folder's tcg-phone).
namespace Android.Content
{
    public class ContentResolver
    {
    }
}

namespace Android.App
{
    public class Context
    {
        public Android.Content.ContentResolver ContentResolver { get; } = new();
    }

    public static class Application
    {
        public static Context Context { get; } = new();
    }
}

namespace Android.Provider
{
    public static class Settings
    {
        public static class Secure
        {
            public const string AndroidId = "android_id";

            private static readonly Lazy<string> device_id = new(ReadDeviceId);

            public static string GetString(Android.Content.ContentResolver resolver, string name)
            {
                // Any name but AndroidId gives null in this stub, unlike Android, which returns
                // the stored value of the named secure setting.
                return name == AndroidId ? device_id.Value : null;
            }

            private static string ReadDeviceId()
            {
                if (File.Exists("/etc/machine-id"))
                {
                    string machine_id = File.ReadAllText("/etc/machine-id").Trim();
                    if (machine_id.Length >= 16)
                        return machine_id.Substring(0, 16);
                }

                string folder = Environment.GetEnvironmentVariable("TCG_PHONE_DIR") ?? Path.Combine(Path.GetTempPath(), "tcg-phone");
                string file = Path.Combine(folder, "android_id");
                if (!File.Exists(file))
                {
                    Directory.CreateDirectory(folder);
                    File.WriteAllText(file, Convert.ToHexString(System.Security.Cryptography.RandomNumberGenerator.GetBytes(8)).ToLowerInvariant());
                }
                return File.ReadAllText(file).Trim();
            }
        }
    }
}
