using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading;
using UnityEngine;

namespace Example
{
	/// <summary>
	/// `client [--backend URL] [--appkey KEY] [--data DIR]`: builds the game's scene and runs it at
	/// real time, 60 frames a second, reading one typed command a line from stdin between frames;
	/// at the end of stdin, or on quit, it stops. `server ... netaddress A netport N ...`: the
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

			// Frames of 1/60 s kept in step with the clock, so that a piped session plays the same way each time.
			const float dt = 1 / 60f;
			Stopwatch clock = Stopwatch.StartNew();
			long frame = 0, waitUntil = 0;
			Commands commands = new Commands(Console.Out, s => waitUntil = Math.Max(waitUntil, frame + (long)Math.Round(s / dt)));
			Scene.StartClient(o);
			while (!Engine.QuitRequested && !commands.Quit)
			{
				commands.Step(dt);
				frame++;
				if (frame >= waitUntil)
				{
					if (lines.TryTake(out string line, 5))
						commands.Run(line);
					else if (lines.IsCompleted && args[0] == "client")
						break;
				}
				int sleep = (int)(frame * dt * 1000 - clock.ElapsedMilliseconds);
				if (sleep > 0)
					Thread.Sleep(sleep);
			}
			return 0;
		}
	}
}
