using System;
using UnityEngine;

namespace Tavern.Ralvaro
{
    /// <summary>
    /// One social network's way of ranking, searching users and searching posts (see Picker).
    /// </summary>
    public interface IPicker
    {
        void Calc(MonoBehaviour owner, long[] famous, long[] seed, Action<SNSUser[]> callback);
        void Search(MonoBehaviour owner, string query, Action<SNSUser[]> callback);
        void SearchPost(MonoBehaviour owner, string query, Action<SNSPost[]> callback);
    }
}
