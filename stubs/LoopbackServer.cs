// Stand-in for the switches server and the analytics collector (not the real services): HTTP on
// 127.0.0.1 at a free port. GET serves a file under the root folder (the query is ignored); both print
// what they receive.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;

public class LoopbackServer {
  public readonly string url;
  readonly HttpListener listener = new HttpListener();
  readonly string root;

  public LoopbackServer(string root) {
    this.root = root;
    var probe = new TcpListener(IPAddress.Loopback, 0);
    probe.Start();
    url = $"http://127.0.0.1:{((IPEndPoint) probe.LocalEndpoint).Port}/";
    probe.Stop();
    listener.Prefixes.Add(url);
    listener.Start();
    listener.BeginGetContext(serve, null);
  }

  void serve(IAsyncResult ar) {
    var context = listener.EndGetContext(ar);
    listener.BeginGetContext(serve, null);
    var request = context.Request;
    var response = context.Response;
    if (request.HttpMethod == "POST") {
      Console.WriteLine("[collector] " + new StreamReader(request.InputStream).ReadToEnd());
    } else {
      Console.WriteLine("[switches server] GET " + request.Url.PathAndQuery);
      var file = Path.Combine(root, request.Url.AbsolutePath.TrimStart('/'));
      if (File.Exists(file)) {
        var body = File.ReadAllBytes(file);
        response.OutputStream.Write(body, 0, body.Length);
      } else response.StatusCode = 404;
    }
    response.Close();
  }
}
