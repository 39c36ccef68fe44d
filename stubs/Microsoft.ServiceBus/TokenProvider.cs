// Stand-in for Microsoft.ServiceBus.TokenProvider: keeps the shared access key name and key of a relay.
using System;

namespace Microsoft.ServiceBus
{
    public class TokenProvider
    {
        private TokenProvider(string keyName, string sharedAccessKey)
        {
            KeyName = keyName;
            SharedAccessKey = sharedAccessKey;
        }

        public string KeyName { get; }

        public string SharedAccessKey { get; }

        /// <summary>
        /// This only stores the pair; the Service Bus provider also builds signed tokens from it,
        /// which this stub never does.
        /// </summary>
        public static TokenProvider CreateSharedAccessSignatureTokenProvider(string keyName, string sharedAccessKey)
        {
            if (string.IsNullOrEmpty(keyName))
                throw new ArgumentNullException(nameof(keyName));
            if (string.IsNullOrEmpty(sharedAccessKey))
                throw new ArgumentNullException(nameof(sharedAccessKey));
            return new TokenProvider(keyName, sharedAccessKey);
        }
    }
}
