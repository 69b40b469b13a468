// Stand-in for the game's CDN and its image check service, servers that are not here: serves the
// files of one folder over HTTP on this machine, and answers the check service's query
// (?url=...&client_id=...) with {"code":1} when the named image is among those files and
// {"code":-1} when it is not. Every request is printed and kept in Requests.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

public class CdnServer : IDisposable
{
    readonly HttpListener listener = new HttpListener();
    readonly string root;
    public readonly List<string> Requests = new List<string>();

    public CdnServer(string folder, params string[] prefixes)
    {
        root = Path.GetFullPath(folder);
        foreach (string p in prefixes) listener.Prefixes.Add(p);
        listener.Start();
        new Thread(Serve) { IsBackground = true }.Start();
    }

    void Serve()
    {
        while (listener.IsListening)
        {
            HttpListenerContext context;
            try { context = listener.GetContext(); }
            catch (Exception) { return; }
            Answer(context);
        }
    }

    string FileOf(string urlPath)
    {
        string path = Path.GetFullPath(Path.Combine(root, Uri.UnescapeDataString(urlPath).TrimStart('/')));
        return path.StartsWith(root) && File.Exists(path) ? path : null;
    }

    void Answer(HttpListenerContext context)
    {
        Uri url = context.Request.Url;
        byte[] body;
        int status = 200;
        if (url.AbsolutePath.EndsWith("/check"))
        {
            Uri image;
            string asked = context.Request.QueryString["url"];
            bool known = Uri.TryCreate(asked, UriKind.Absolute, out image) && FileOf(image.AbsolutePath) != null;
            body = Encoding.UTF8.GetBytes("{\"code\":" + (known ? 1 : -1) + "}");
        }
        else
        {
            string file = FileOf(url.AbsolutePath);
            if (file == null) status = 404;
            body = file == null ? Encoding.UTF8.GetBytes("not found") : File.ReadAllBytes(file);
        }
        lock (Requests) Requests.Add(url.Authority + url.AbsolutePath);
        Console.WriteLine("{0} {1} {2}", context.Request.HttpMethod, url, status);
        context.Response.StatusCode = status;
        context.Response.ContentLength64 = body.Length;
        try { context.Response.OutputStream.Write(body, 0, body.Length); context.Response.Close(); }
        catch (Exception) { }
    }

    public void Dispose() { listener.Close(); }
}
