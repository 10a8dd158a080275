// The console start: boots the game, then carries out one command a line from standard input; at the end of input the
// application quits as a phone app does.
using System;
using UnityEngine;

public static class Program
{
    public static void Main()
    {
        Console.Write(GamePlayer.Boot());
        string line;
        while (!EngineHost.QuitRequested && (line = Console.ReadLine()) != null)
            Console.Write(GamePlayer.Execute(line));
        if (!EngineHost.QuitRequested) Console.Write(GamePlayer.Execute("quit"));
    }
}
