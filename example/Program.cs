// Plays the engine's part for the library, and no more: hosts or connects through WindNetwork,
// then calls its Update about every 15 ms, as the engine's frame loop would.
using System;
using System.Linq;
using System.Threading;
using UnityEngine;

namespace NorroRix.Network.Example
{
    /// <summary>
    /// Dispatches on args[0] and exits with exitCode, which only the client's disconnect handler
    /// ever changes.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            // The client form needs at least one word, so it asks for three arguments and the
            // server form for two. With "client h:1" there are only two, so the usage line is
            // printed. With no arguments, FirstOrDefault gives null and the length check alone
            // fails.
            if (args.Length < (args.FirstOrDefault() == "client" ? 3 : 2) || args[0] != "server" && args[0] != "client")
            {
                Console.WriteLine("usage: server HOST:PORT | client HOST:PORT WORD...");
                return 1;
            }
            // -1 means still running. Only the client's disconnect handler sets it, so a server
            // runs until the process is stopped.
            int exitCode = -1;
            if (args[0] == "server")
            {
                WindNetwork.onConnected += (id, length, receive, send) => Console.WriteLine($"connected {id} from {WindNetwork.GetIPAddress(id)}");
                WindNetwork.onDatagramReceived += (id, length, receive, send) =>
                {
                    receive.Read(out string text);
                    Console.WriteLine($"received {text} from {id}");
                    // The text just read goes back to the same peer through the send datagram.
                    send.Write(text);
                    WindNetwork.SendReliable(id);
                };
                WindNetwork.onDisconnected += (id, length, receive, send) => Console.WriteLine($"disconnected {id}");
                WindNetwork.HostServer(args[1]);
            }
            else
            {
                string[] words = args.Skip(2).ToArray();
                int answers = 0;
                WindNetwork.onConnected += (id, length, receive, send) =>
                {
                    foreach (string word in words)
                    {
                        // Reset rewinds the send datagram so that each word is written from its
                        // start.
                        send.Reset().Write(word);
                        WindNetwork.SendReliable(id);
                    }
                };
                WindNetwork.onDatagramReceived += (id, length, receive, send) =>
                {
                    receive.Read(out string text);
                    Console.WriteLine(text);
                    // Every word is answered once. With words a and b, the second reply makes
                    // answers 2, equal to words.Length, so the client ends the connection and its
                    // disconnect handler then sets 0.
                    if (++answers == words.Length)
                    {
                        WindNetwork.Disconnect(id);
                    }
                };
                // 0 after its own Disconnect, 1 when refused or when no server answered.
                WindNetwork.onDisconnected += (id, length, receive, send) => exitCode = answers == words.Length ? 0 : 1;
                // -1 means the attempt failed at once, as for a name that does not resolve, so no
                // frame loop runs.
                if (WindNetwork.ConnectTo(args[1]) == -1)
                {
                    return 1;
                }
            }
            while (exitCode == -1)
            {
                // One frame of the library's work; the sleep keeps frames about 15 ms apart.
                GameObject.Find("Network").SendMessage("Update");
                Thread.Sleep(15);
            }
            return exitCode;
        }
    }
}
