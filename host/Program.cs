// The start: what the Unity player does for the game, headless; then the player's steps given on the command line.
using System;
using System.Collections.Generic;

namespace Host
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int? serverPort = null;
            bool tutorial = false, competition = false;
            int eventLength = 0;
            var steps = new List<string>();
            for (int i = 0; i < args.Length; i++)
                if (args[i] == "--server" && i + 1 < args.Length) serverPort = int.Parse(args[++i]);
                else if (args[i] == "--data" && i + 1 < args.Length) UnityEngine.Application.persistentDataPath = args[++i]; // the same player data (and guest) across runs
                else if (args[i] == "--tutorial") tutorial = true;
                else if (args[i] == "--competition") competition = true; // the server stand-in's special event: the weekly competition
                else if (args[i] == "--event-length" && i + 1 < args.Length) eventLength = int.Parse(args[++i]); // its end, seconds after the guest's first login
                else steps.Add(args[i]);

            using (var boot = new Boot(serverPort, tutorial, competition, eventLength))
            {
                if (boot.Failure != null)
                {
                    Console.WriteLine("boot failed: " + boot.Failure);
                    return 1;
                }
                Console.WriteLine("boot done: " + Steps.Where());
                foreach (string step in steps)
                {
                    try
                    {
                        Steps.Do(step);
                    }
                    catch (StepFailed e)
                    {
                        Console.WriteLine("step failed: " + e.Message);
                        return 1;
                    }
                }
                return 0;
            }
        }
    }
}
