// Stand-in for the Parse SDK's ParseUser: sign-up, log-in, log-out and the current user, kept by the store.
using System.Threading.Tasks;
using Parse.Internal;

namespace Parse
{
    public class ParseUser : ParseObject
    {
        internal string PendingPassword;

        public ParseUser()
            : base(ParseStore.UserClassName)
        {
        }

        public static ParseUser CurrentUser
        {
            get { return ParseStore.CurrentUser; }
        }

        public static ParseQuery<ParseUser> Query
        {
            get { return new ParseQuery<ParseUser>(ParseStore.UserClassName); }
        }

        public string Username
        {
            get
            {
                string name;
                return TryGetValue("username", out name) ? name : null;
            }
            set { this["username"] = value; }
        }

        /// <summary>Write-only, as in the SDK: it is sent with the next sign-up or save.</summary>
        public string Password
        {
            set
            {
                lock (Sync)
                {
                    PendingPassword = value;
                }
            }
        }

        public string SessionToken { get; internal set; }

        public Task SignUpAsync()
        {
            return ParseStore.Run(() => ParseStore.SignUp(this));
        }

        public static Task<ParseUser> LogInAsync(string username, string password)
        {
            return ParseStore.Run(() => ParseStore.LogIn(username, password));
        }

        public static Task LogOutAsync()
        {
            return ParseStore.Run(() => ParseStore.LogOut());
        }
    }
}
