// The start: `dotnet run --project Host -- [--sns twitter|weibo] [tavern|quest]`, then typed commands
// (click N|name, type TEXT, back, wait SECONDS, quit); after each, what a player would see.
using System;
using Tavern.Common;

namespace Host
{
	public static class Program
	{
		public static void Main(string[] args)
		{
			string scene = "tavern";
			for (int i = 0; i < args.Length; i++)
			{
				if (args[i] == "--sns")
				{
					Config.Sns = args[++i] == "twitter" ? SNS.Twitter : SNS.Weibo;
				}
				else
				{
					scene = args[i];
				}
			}
			Game.Boot(scene);
			Console.WriteLine(Game.Look());
			string line;
			while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
			{
				Console.WriteLine("> " + line);
				Console.WriteLine(Game.Do(line.Trim()));
			}
		}
	}
}
