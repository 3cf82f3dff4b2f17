// Stand-in for the ghost server that src/util/FileUtil.cs talks to (the host named in FileUtil, read
// from the project setting play_car/ghost_server/host), which cannot be had here. A plain HTTP server
// on 127.0.0.1 at a free port:
//   POST /ghost/upload    multipart form with the ghost file in the field "file"; headers
//                         Game-Platform, RankId, Kid, MacKey. The file is kept under RankId and the
//                         uploading player.
//   GET  /ghost/download  headers Game-Platform, RankId, OpenId: the file kept for that rank and
//                         player, else 404.
// The upload carries the player's TapTap access token (Kid, MacKey), not the OpenId. The real server
// resolves the token to the player; this stand-in cannot, so the test gives it that answer in
// Players (kid -> openId). An upload whose Kid is not there is refused with 401, as an unknown token
// would be; MacKey is not checked. Nothing is answered that was not uploaded.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace GhostServerStandIn;

public sealed class GhostServer : IDisposable
{
    /// <summary>Which player each access token (Kid) belongs to, as the real server would resolve it.</summary>
    public readonly Dictionary<string, string> Players = new();

    private readonly Dictionary<(string RankId, string OpenId), byte[]> _files = new();
    private readonly HttpListener _listener = new();

    public GhostServer()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        Url = $"http://127.0.0.1:{port}";
        _listener.Prefixes.Add(Url + "/");
        _listener.Start();
        Task.Run(Serve);
    }

    /// <summary>The address to give FileUtil as its host.</summary>
    public string Url { get; }

    /// <summary>The file kept for this rank and player, or null.</summary>
    public byte[] File(string rankId, string openId)
    {
        lock (_files)
        {
            return _files.GetValueOrDefault((rankId, openId));
        }
    }

    private async Task Serve()
    {
        while (_listener.IsListening)
        {
            HttpListenerContext context;
            try
            {
                context = await _listener.GetContextAsync();
            }
            catch (Exception) when (!_listener.IsListening)
            {
                return;
            }

            try
            {
                Handle(context.Request, context.Response);
            }
            finally
            {
                context.Response.Close();
            }
        }
    }

    private void Handle(HttpListenerRequest request, HttpListenerResponse response)
    {
        var rankId = request.Headers["RankId"];
        var path = request.Url!.AbsolutePath;
        if (request.HttpMethod == "POST" && path == "/ghost/upload")
        {
            string openId;
            lock (Players)
            {
                openId = Players.GetValueOrDefault(request.Headers["Kid"] ?? "");
            }

            var file = FormFile(request, "file");
            if (openId == null || file == null || string.IsNullOrEmpty(rankId))
            {
                Reply(response, openId == null ? 401 : 400, "refused");
                return;
            }

            lock (_files)
            {
                _files[(rankId, openId)] = file;
            }

            Reply(response, 200, $"kept {file.Length} bytes for {rankId}/{openId}");
            return;
        }

        if (request.HttpMethod == "GET" && path == "/ghost/download")
        {
            var data = File(rankId ?? "", request.Headers["OpenId"] ?? "");
            if (data == null)
            {
                Reply(response, 404, "no ghost");
                return;
            }

            response.ContentType = "application/octet-stream";
            response.OutputStream.Write(data);
            return;
        }

        Reply(response, 404, "not found");
    }

    private static void Reply(HttpListenerResponse response, int status, string text)
    {
        response.StatusCode = status;
        response.OutputStream.Write(Encoding.UTF8.GetBytes(text));
    }

    /// <summary>The content of the multipart form field with this name, or null.</summary>
    private static byte[] FormFile(HttpListenerRequest request, string field)
    {
        var type = request.ContentType ?? "";
        var at = type.IndexOf("boundary=", StringComparison.Ordinal);
        if (at < 0)
        {
            return null;
        }

        var boundary = Encoding.ASCII.GetBytes("\r\n--" + type[(at + 9)..].Split(';')[0].Trim('"'));
        using var body = new MemoryStream();
        request.InputStream.CopyTo(body);
        // A leading CRLF lets the first delimiter be found like the others.
        var bytes = new byte[body.Length + 2];
        bytes[0] = (byte)'\r';
        bytes[1] = (byte)'\n';
        body.ToArray().CopyTo(bytes, 2);
        var headerEnd = Encoding.ASCII.GetBytes("\r\n\r\n");
        var start = Find(bytes, boundary, 0);
        while (start >= 0)
        {
            var partStart = start + boundary.Length;
            var next = Find(bytes, boundary, partStart);
            var contentStart = Find(bytes, headerEnd, partStart);
            if (next < 0 || contentStart < 0 || contentStart > next)
            {
                return null;
            }

            var headers = Encoding.UTF8.GetString(bytes, partStart, contentStart - partStart);
            if (headers.Contains($"name={field};") || headers.Contains($"name=\"{field}\""))
            {
                return bytes[(contentStart + headerEnd.Length)..next];
            }

            start = next;
        }

        return null;
    }

    private static int Find(byte[] data, byte[] pattern, int from)
    {
        return data.AsSpan(from).IndexOf(pattern) is var i and >= 0 ? from + i : -1;
    }

    public void Dispose()
    {
        _listener.Close();
    }
}
