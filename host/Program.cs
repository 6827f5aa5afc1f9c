// The start: what the Unity player does for the game, headless.
using System;

namespace Host
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string failure = Boot.Run();
            if (failure != null)
            {
                Console.WriteLine("boot failed: " + failure);
                return 1;
            }
            Console.WriteLine("boot done: main page shown");
            return 0;
        }
    }
}
