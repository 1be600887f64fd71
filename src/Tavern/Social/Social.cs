/*
 * Hands callbacks the token held in Token, synchronously and possibly null.
 */
using System;

using Tavern.Ralvaro;

namespace Tavern.Social
{
    public static class Social
    {
        public static string Token;

        public static void FcmToken(Action<string> callback)
        {
            callback(Token);
        }
    }
}
