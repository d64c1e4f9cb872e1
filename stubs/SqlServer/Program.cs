// A stand-in for Microsoft SQL Server, which cannot run on this machine: it speaks enough TDS for
// Mono's System.Data.SqlClient and does the work of the project's stored procedures over its own
// tables. This file starts it: dotnet SqlServerStandIn.dll [--port 14330] [--data ./sqlserver.json]
using System.Net;
using System.Net.Sockets;
using SqlServerStandIn;

int port = 14330;
string data = "sqlserver.json";
for (int i = 0; i < args.Length; i++)
{
    if (args[i] == "--port" && i + 1 < args.Length && int.TryParse(args[i + 1], out int p) && p is > 0 and < 65536) port = p;
    else if (args[i] == "--data" && i + 1 < args.Length) data = args[i + 1];
    else
    {
        Console.Error.WriteLine("usage: SqlServerStandIn [--port 14330] [--data ./sqlserver.json]");
        return 2;
    }
    i++;
}

var store = new Store(data);
store.Load();
var listener = new TcpListener(IPAddress.Loopback, port);
try
{
    listener.Start();
}
catch (SocketException e)
{
    Console.Error.WriteLine($"cannot listen on 127.0.0.1:{port}: {e.Message}");
    return 1;
}
Console.WriteLine($"listening on 127.0.0.1:{port}");

for (int connections = 0; ; connections++)
{
    try
    {
        var client = listener.AcceptTcpClient();
        client.NoDelay = true;
        var session = new Session(client, store, (ushort)(51 + connections % 30000));
        new Thread(session.Serve) { IsBackground = true, Name = "connection " + connections }.Start();
    }
    catch (SocketException e)
    {
        Console.Error.WriteLine("accept failed: " + e.Message);
    }
}
