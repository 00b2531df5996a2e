// Stand-in for the sign-in service client: accounts (email, display name, salted password hash)
// are kept in accounts.json in the phone folder (setting TCG_PHONE_DIR, default the temp folder's
// tcg-phone), so a restart of the app finds them. Create refuses a taken email, sign-in refuses an
// unknown email or a wrong password, and a reset needs a known email.
using System.Security.Cryptography;
using System.Text.Json;

namespace Firebase.Auth
{
    public class FirebaseAuthConfig
    {
        public string ApiKey { get; set; }
        public string AuthDomain { get; set; }
    }

    public class FirebaseAuthException : Exception
    {
        public FirebaseAuthException(string message) : base(message) { }
    }

    /// <summary>
    /// The signed-in account.
    /// </summary>
    public class User
    {
        private readonly FirebaseAuthClient client;

        internal User(FirebaseAuthClient client, string uid)
        {
            this.client = client;
            Uid = uid;
        }

        public string Uid { get; }

        public Task DeleteAsync()
        {
            // Removes the account from the local file only, and throws USER_NOT_FOUND when it is
            // already gone.
            client.Delete(Uid);
            return Task.CompletedTask;
        }
    }

    public class FirebaseAuthClient
    {
        private static readonly object file_lock = new();
        private readonly string accounts_file;

        public FirebaseAuthClient(FirebaseAuthConfig config)
        {
            // The config's ApiKey and AuthDomain are ignored in this stub. Accounts come from a
            // local file instead of the Firebase service, which the real client calls with that
            // key.
            string folder = Environment.GetEnvironmentVariable("TCG_PHONE_DIR") ?? Path.Combine(Path.GetTempPath(), "tcg-phone");
            Directory.CreateDirectory(folder);
            accounts_file = Path.Combine(folder, "accounts.json");
        }

        public User User { get; private set; }

        public Task<User> CreateUserWithEmailAndPasswordAsync(string email, string password, string displayName = null)
        {
            lock (file_lock)
            {
                var accounts = Load();
                if (accounts.Any(a => string.Equals(a.Email, email, StringComparison.OrdinalIgnoreCase)))
                    throw new FirebaseAuthException("EMAIL_EXISTS: an account with this email already exists.");

                var salt = RandomNumberGenerator.GetBytes(16);
                var account = new Account
                {
                    Uid = Guid.NewGuid().ToString("N"),
                    Email = email,
                    DisplayName = displayName,
                    Salt = Convert.ToBase64String(salt),
                    PasswordHash = Hash(password, salt),
                    Created = DateTime.Now
                };
                accounts.Add(account);
                Save(accounts);
                User = new User(this, account.Uid);
                return Task.FromResult(User);
            }
        }

        public Task<User> SignInWithEmailAndPasswordAsync(string email, string password)
        {
            Account account;
            lock (file_lock)
                account = Load().FirstOrDefault(a => string.Equals(a.Email, email, StringComparison.OrdinalIgnoreCase));
            if (account is null || account.PasswordHash != Hash(password, Convert.FromBase64String(account.Salt)))
                throw new FirebaseAuthException("INVALID_LOGIN_CREDENTIALS: the email or the password is wrong.");

            User = new User(this, account.Uid);
            return Task.FromResult(User);
        }

        public Task ResetEmailPasswordAsync(string email)
        {
            bool known;
            lock (file_lock)
                known = Load().Any(a => string.Equals(a.Email, email, StringComparison.OrdinalIgnoreCase));
            if (!known)
                throw new FirebaseAuthException($"EMAIL_NOT_FOUND: no account has the email {email}.");

            // Only a console line is written and no email is sent, unlike the real service, which
            // mails a reset link to the address.
            Console.WriteLine($"[sign-in service] password reset link sent to {email}");
            return Task.CompletedTask;
        }

        internal void Delete(string uid)
        {
            lock (file_lock)
            {
                var accounts = Load();
                if (accounts.RemoveAll(a => a.Uid == uid) == 0)
                    throw new FirebaseAuthException("USER_NOT_FOUND: the account no longer exists.");
                Save(accounts);
            }
            if (User?.Uid == uid)
                User = null;
        }

        private static string Hash(string password, byte[] salt)
        {
            return Convert.ToBase64String(Rfc2898DeriveBytes.Pbkdf2(password ?? "", salt, 10000, HashAlgorithmName.SHA256, 32));
        }

        private List<Account> Load()
        {
            return File.Exists(accounts_file) ? JsonSerializer.Deserialize<List<Account>>(File.ReadAllText(accounts_file)) ?? new() : new();
        }

        private void Save(List<Account> accounts)
        {
            File.WriteAllText(accounts_file, JsonSerializer.Serialize(accounts));
        }

        private class Account
        {
            public string Uid { get; set; }
            public string Email { get; set; }
            public string DisplayName { get; set; }
            public string Salt { get; set; }
            public string PasswordHash { get; set; }
            public DateTime Created { get; set; }
        }
    }
}
