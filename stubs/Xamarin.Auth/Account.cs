// Stand-in for Xamarin.Auth: Account (a user name and its string properties, e.g. the tokens of a sign-in).
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace Xamarin.Auth
{
    public class Account
    {
        public Account()
            : this(string.Empty, null)
        {
        }

        public Account(string username, IDictionary<string, string> properties)
        {
            Username = username;
            Properties = properties == null ? new Dictionary<string, string>() : new Dictionary<string, string>(properties);
        }

        public string Username { get; set; }

        public Dictionary<string, string> Properties { get; private set; }

        /// <summary>The user name and properties as one form-encoded string.</summary>
        public override string ToString() =>
            string.Join("&", new[] { "username=" + WebUtility.UrlEncode(Username ?? string.Empty) }
                .Concat(Properties.Select(p => WebUtility.UrlEncode(p.Key) + "=" + WebUtility.UrlEncode(p.Value ?? string.Empty))));
    }
}
