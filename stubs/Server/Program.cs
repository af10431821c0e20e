// Stand-in for the game's SmartFoxServer 2X server: a console program that keeps accounts, settings,
// photos, chat and match rooms in memory and listens on 127.0.0.1 only.
using System;
using System.Threading;

public static class Program
{
    public static void Main(string[] args)
    {
        int port = args.Length > 0 ? int.Parse(args[0]) : 9933;
        var server = new GameServer(port);
        server.Start();
        Console.WriteLine("Server stand-in listening on 127.0.0.1:" + server.Port);
        Thread.Sleep(Timeout.Infinite);
    }
}
