using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using GalroTec.GARBERO_PCOPS;
using PosTerminal;
using Xunit;

/// <summary>
/// Starts the card terminal stand-in in this process: on a free loopback port, and on the far end
/// of two socat pty pairs, the second with a customer who cancels every sale. The library logs
/// into the working folder, so the sales of this collection run one at a time.
/// </summary>
public sealed class TerminalFixture : IDisposable
{
    public const long Limit = 50000;
    public readonly int TcpPort;
    public readonly string SerialPort, CancellingSerialPort;
    private readonly BlockingCollection<string> reports = new BlockingCollection<string>();
    private readonly List<Process> pairs = new List<Process>();

    public TerminalFixture()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        TcpPort = ((IPEndPoint)listener.LocalEndpoint).Port;
        var terminal = NewTerminal(false);
        new Thread(() => terminal.ServeTcp(listener)) { IsBackground = true }.Start();
        SerialPort = StartSerial(false);
        CancellingSerialPort = StartSerial(true);
    }

    public static string Text(string code) => GARBERO_ErrorMessageResource.ResourceManager.GetString(code);

    /// <summary>The stand-in's line for the sale of this amount.</summary>
    public string Report(string amount)
    {
        while (reports.TryTake(out string line, 10000))
            if (line.Contains("amount=" + amount + " "))
                return line;
        return null;
    }

    private Terminal NewTerminal(bool cancel) => new Terminal { Limit = Limit, Cancel = cancel, Report = reports.Add };

    private string StartSerial(bool cancel)
    {
        string name = Path.Combine(Path.GetTempPath(), "galrotec-" + Guid.NewGuid().ToString("N"));
        pairs.Add(Process.Start("socat", $"pty,raw,echo=0,link={name}-pos pty,raw,echo=0,link={name}-term"));
        for (int i = 0; i < 50 && !(File.Exists(name + "-pos") && File.Exists(name + "-term")); i++)
            Thread.Sleep(100);
        var port = new SerialPort(name + "-term", 2400, Parity.None, 8, StopBits.One);
        port.Open();
        var terminal = NewTerminal(cancel);
        new Thread(() => terminal.ServeSerial(port)) { IsBackground = true }.Start();
        return name + "-pos";
    }

    public void Dispose()
    {
        foreach (var socat in pairs)
            socat.Kill();
    }
}

[CollectionDefinition("Terminal")]
public class TerminalCollection : ICollectionFixture<TerminalFixture>
{
}
