// Stand-in for the game's server: starts it on 127.0.0.1 at the given port with the given data
// file, until a key is pressed or the process is ended.
using System;
using System.Threading;

namespace SelnoRelServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: SelnoRelServer <port> <data.json>");
                return 2;
            }
            using (Server server = Server.FromFile(args[1]))
            {
                server.Start(int.Parse(args[0]));
                Console.WriteLine("SelnoRel stand-in server listening on " + server.Address);
                Thread.Sleep(Timeout.Infinite);
            }
            return 0;
        }
    }
}
