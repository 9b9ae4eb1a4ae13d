// Starts the game and reads a player's commands, one a line, printing the screen after each.
// Option --play LevelN sets the scene's EditorController to play that level on start.
using System;
using UnityEngine;

public static class Program
{
    public static void Main(string[] args)
    {
        var play = Array.IndexOf(args, "--play");
        Scene.Load(play >= 0 && play + 1 < args.Length ? args[play + 1] : null);
        Engine.RunUntilSettled(Player.SettleSeconds);
        Console.Write(Player.Show());
        string line;
        while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
        {
            Console.WriteLine("> " + line);
            Player.Run(line);
            Console.Write(Player.Show());
        }
        if (Engine.exceptionCount > 0) Console.WriteLine("script exceptions: " + Engine.exceptionCount);
    }
}
