/*
 * A tiny HTTP file server on 127.0.0.1 for download tests. One shared instance serves the whole
 * test run and points TYRYPYRY_MODEL_HOST at itself, so model downloads reach it and never the
 * real model host. Files maps a URL path ("/owner/repo/resolve/main/file") to its bytes; a path
 * mapped to null answers 500, a path not in the map answers 404. HEAD gives the length only.
 */
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;

namespace Tyrypyry.Tests;

public sealed class LocalServer
{
    public static readonly LocalServer Shared = new();

    private readonly HttpListener _http = new();

    public ConcurrentDictionary<string, byte[]?> Files { get; } = new();

    public string Url { get; }

    private LocalServer()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        Url = $"http://127.0.0.1:{port}";
        _http.Prefixes.Add(Url + "/");
        _http.Start();
        Environment.SetEnvironmentVariable("TYRYPYRY_MODEL_HOST", Url);
        _ = Task.Run(async () =>
        {
            while (_http.IsListening)
            {
                var ctx = await _http.GetContextAsync();
                _ = Task.Run(() => Answer(ctx));
            }
        });
    }

    /// <summary>Makes the path answer 500 until it is served again.</summary>
    public void Fail(string path) => Files[path] = null;

    private void Answer(HttpListenerContext ctx)
    {
        using var resp = ctx.Response;
        if (!Files.TryGetValue(ctx.Request.Url!.AbsolutePath, out var body)) { resp.StatusCode = 404; return; }
        if (body == null) { resp.StatusCode = 500; return; }
        resp.ContentLength64 = body.Length;
        if (ctx.Request.HttpMethod != "HEAD") resp.OutputStream.Write(body);
    }
}
