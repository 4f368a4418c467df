#if !BESTHTTP_DISABLE_AUTHENTICATION

using System;


#if NETFX_CORE
using Windows.Security.Cryptography;
using Windows.Security.Cryptography.Core;
#else
using System.Security.Cryptography;
#endif

namespace BestHTTP.Authentication
{
    /// <summary>
    /// Immutable credentials structure.
    /// </summary>
    public sealed class Credentials
    {
        /// <summary>
        /// Creates a credential with Unknown authentication type.
        /// </summary>
        /// <param name="userName">Non-Null UserName field.</param>
        /// <param name="password">Non-Null password field.</param>
        public Credentials(string userName, string password)
            :this(AuthenticationTypes.Unknown, userName, password)
        { }

        /// <summary>
        /// Creates a credential with the given authentication type.
        /// </summary>
        /// <param name="type">Authentication type</param>
        /// <param name="userName">Non-Null UserName field.</param>
        /// <param name="password">Non-Null password field.</param>
        public Credentials(AuthenticationTypes type, string userName, string password)
        {
            this.Type = type;
            this.UserName = userName;
            this.Password = password;
        }

        /// <summary>
        /// Used authentication type.
        /// </summary>
        public AuthenticationTypes Type { get; private set; }

        /// <summary>
        /// User name send to the server.
        /// </summary>
        public string UserName { get; private set; }

        /// <summary>
        /// Password send to the server.
        /// </summary>
        public string Password { get; private set; }
    }
}
#endif
