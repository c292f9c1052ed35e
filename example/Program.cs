using System;
using System.Globalization;
using System.IO;

namespace GameHost
{
	/// <summary>
	/// The start: builds the main scene, runs it at 30 frames a second and reads commands from standard input,
	/// one a line (# starts a comment): tap NAME, swipe X Y, type [TEXT], wait SECONDS, show [NAME],
	/// add COMPONENT NAME [field=value ...], call TARGET.MEMBER [args], quit.
	/// </summary>
	public static class Program
	{
		const string Usage = "usage: GameHost [--save DIR]   (commands on standard input: tap NAME, swipe X Y, type [TEXT], "
			+ "wait SECONDS, show [NAME], add COMPONENT NAME [field=value ...], call TARGET.MEMBER [args], quit)";

		public static int Main(string[] args)
		{
			CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
			CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
			string save = Environment.GetEnvironmentVariable("GAMEHOST_SAVE");
			for (int i = 0; i < args.Length; i++)
			{
				if (args[i] == "--save" && i + 1 < args.Length) save = args[++i];
				else
				{
					Console.WriteLine(Usage);
					return args[i] == "--help" || args[i] == "-h" ? 0 : 2;
				}
			}
			if (string.IsNullOrEmpty(save)) save = Path.Combine(Directory.GetCurrentDirectory(), "save");

			try
			{
				Scene.Build(save);
				// A first start registers, then syncs with the server: both answers are in after three frames.
				Scene.Frame();
				Scene.Frame();
				Scene.Frame();
			}
			catch (Exception e)
			{
				Commands.Report(e);
			}
			string line;
			while ((line = Console.ReadLine()) != null)
			{
				line = line.Trim();
				if (line.Length == 0 || line.StartsWith("#")) continue;
				Console.WriteLine("> " + line);
				if (!Commands.Run(line)) break;
			}
			try
			{
				Scene.Quit();
			}
			catch (Exception e)
			{
				Commands.Report(e);
			}
			return 0;
		}
	}
}
