// Stand-in for the game's question-and-answer server: an in-memory tree of values addressed by
// '/' paths, holding posts/{key} {question, postBy, answers {key: {body, by}}} and queue/{key}
// {sortKey, answer, mtime}. Answers at once; nothing is kept past the process.
using System;
using System.Collections.Generic;

public static class QandAServer
{
    static Dictionary<string, object> root = new Dictionary<string, object>();
    static long lastKey;

    /// <summary>The value at path (a Dictionary&lt;string, object&gt; for a branch), or null.</summary>
    public static void Get(string path, Action<object> callback)
    {
        object node = root;
        foreach (var name in path.Split('/'))
        {
            var branch = node as Dictionary<string, object>;
            node = branch != null && branch.ContainsKey(name) ? branch[name] : null;
        }
        callback(node);
    }

    /// <summary>Adds value under path with a new key, later keys sorting after earlier ones.</summary>
    public static string Push(string path, object value)
    {
        var key = string.Format("k{0:D10}", ++lastKey);
        branch(path)[key] = value;
        return key;
    }

    /// <summary>Sets the given children of path, keeping the others.</summary>
    public static void Update(string path, Dictionary<string, object> values)
    {
        var node = branch(path);
        foreach (var kv in values)
        {
            node[kv.Key] = kv.Value;
        }
    }

    static Dictionary<string, object> branch(string path)
    {
        var node = root;
        foreach (var name in path.Split('/'))
        {
            if (!node.ContainsKey(name))
            {
                node[name] = new Dictionary<string, object>();
            }
            node = (Dictionary<string, object>)node[name];
        }
        return node;
    }
}
