// Stand-in for the openXDA server: listens on http://localhost:8989/ unless given another address.

using System;
using System.Threading;
using openXDA.Server;

string address = args.Length > 0 ? args[0] : "http://localhost:8989/";

using XDAServer server = new XDAServer(address);
server.Start();
Console.WriteLine($"openXDA stand-in listening on {address}");
Thread.Sleep(Timeout.Infinite);
