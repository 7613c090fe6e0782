using System;

namespace ObriTo.Common
{
    public static class Networking
    {
        /// <summary>True when the service answered 401: the account's token is no longer valid.</summary>
        public static bool IsUnauthorized(Tuple<bool, int, string> result)
        {
            return result != null && result.Item2 == 401;
        }
    }
}
