namespace Tavern.Common
{
	public enum SNS { Twitter, Weibo }

	public static class Config
	{
		/// <summary>
		/// The social network the heroes are named from; the host's --sns sets it before any picker use.
		/// </summary>
		public static SNS Sns = SNS.Weibo;
	}
}
