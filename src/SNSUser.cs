/*
 * Maps user and post records from two social-network client libraries onto the shared SNSUser and
 * SNSPost types, so callers read one shape whatever service supplied the data. Each post
 * conversion reuses the matching user conversion for its author.
 */
using System;

using ToofuTw;
using WeiboKit;

public class SNSUser {
    public long ID;
    public string Name;
    public string ScreenName;
    public string Icon;
    public string LargeIcon;

    /// <summary>
    /// The large icon comes from the small icon URL with "_normal" replaced by "_400x400", so
    /// ".../abc_normal.jpg" becomes ".../abc_400x400.jpg"; a URL without "_normal" is kept as is.
    /// </summary>
    public static SNSUser from(TweetUser it) {
        return new SNSUser{
            ID = it.id,
            Name = it.name,
            ScreenName = it.screen_name,
            Icon = it.profile_image_url_https,
            LargeIcon = it.profile_image_url_https.Replace("_normal", "_400x400"),
        };
    }

    public static SNSUser from(UserResponse it) {
        return new SNSUser{
            ID = it.id,
            Name = it.name,
            ScreenName = it.screen_name,
            Icon = it.profile_image_url,
            LargeIcon = it.avatar_large,
        };
    }
}

public class SNSPost {
    public SNSUser User;
    public string Text;

    public static SNSPost from(Tweet it) {
        return new SNSPost{
            User = SNSUser.from(it.user),
            Text = it.text,
        };
    }

    public static SNSPost from(StatusResponse it) {
        return new SNSPost{
            User = SNSUser.from(it.user),
            Text = it.text,
        };
    }
}
