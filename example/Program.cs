using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading;
using UnityEngine;

namespace Example
{
	/// <summary>
	/// `client [--backend URL] [--appkey KEY] [--data DIR]`: builds the game's scene and runs it at
	/// real time (about 60 frames a second), reading one typed command a line from stdin between
	/// frames; at the end of stdin, or on quit, it stops. `server ... netaddress A netport N ...`: the
	/// same scene, which the game's startup parameter "server" makes the dedicated server (the
	/// game reads the other parameters itself); it runs until quit.
	/// </summary>
	public static class Program
	{
		public static int Main(string[] args)
		{
			if (args.Length == 0 || (args[0] != "client" && args[0] != "server"))
			{
				Console.Error.WriteLine("usage: Example client|server [--backend URL] [--appkey KEY] [--data DIR] [server: netaddress A netport N minpoolsize N ...]");
				return 2;
			}
			Options o = Options.Parse(args);
			BlockingCollection<string> lines = new BlockingCollection<string>();
			new Thread(() =>
			{
				string l;
				while ((l = Console.In.ReadLine()) != null)
					lines.Add(l);
				lines.CompleteAdding();
			}) { IsBackground = true }.Start();

			Stopwatch clock = Stopwatch.StartNew();
			double last = 0, waitUntil = 0;
			Commands commands = new Commands(Console.Out, s => waitUntil = Math.Max(waitUntil, clock.Elapsed.TotalSeconds + s));
			Scene.StartClient(o);
			while (!Engine.QuitRequested && !commands.Quit)
			{
				double now = clock.Elapsed.TotalSeconds;
				commands.Step((float)Math.Min(now - last, 0.1));
				last = now;
				if (now >= waitUntil)
				{
					if (lines.TryTake(out string line))
						commands.Run(line);
					else if (lines.IsCompleted && args[0] == "client")
						break;
				}
				int sleep = (int)((last + 1 / 60.0 - clock.Elapsed.TotalSeconds) * 1000);
				if (sleep > 0)
					Thread.Sleep(sleep);
			}
			return 0;
		}
	}
}
