// Stand-in of the WELVANO server: serves the config and the core (zipped from Core/ on request), and keeps uploads.
using System;
using System.IO;
using System.IO.Compression;
using System.Net;

var received = Path.GetFullPath(args.Length > 0 ? args[0] : "Received");
var listener = new HttpListener();
listener.Prefixes.Add("http://127.0.0.1:8081/");
listener.Start();
Console.WriteLine("WELVANO server stand-in on http://127.0.0.1:8081/, uploads to " + received);
while (true)
{
	var context = listener.GetContext();
	var request = context.Request;
	var path = request.Url.AbsolutePath;
	var body = new MemoryStream();
	Console.WriteLine(request.HttpMethod + " " + path);
	if (request.HttpMethod == "GET" && path == "/WELVANOServerConfig.ini")
		body.Write(File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "WELVANOServerConfig.ini")));
	else if (request.HttpMethod == "GET" && path == "/WELVANOCore-ToLua.zip")
		ZipFile.CreateFromDirectory(Path.Combine(AppContext.BaseDirectory, "Core"), body);
	else if (request.HttpMethod == "PUT" && path.StartsWith("/Upload/"))
	{
		Directory.CreateDirectory(received);
		using (var file = File.Create(Path.Combine(received, Path.GetFileName(path))))
			request.InputStream.CopyTo(file);
	}
	else
		context.Response.StatusCode = 404;
	context.Response.Close(body.ToArray(), false);
}
