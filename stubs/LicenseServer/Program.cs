// Stand-in for the licence server that LicenseAuthWindow asks (AppConstants.LicenseServerUrl,
// http://localhost:50090/). It refuses every key: each request gets 403 and a line on the console.
using System;
using System.IO;
using System.Net;
using System.Text;

using var listener = new HttpListener();
listener.Prefixes.Add("http://localhost:50090/");
listener.Start();
Console.WriteLine("listening: http://localhost:50090/ (every key is refused); Ctrl+C ends");

while (true)
{
    var context = listener.GetContext();
    using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
    {
        Console.WriteLine($"{context.Request.HttpMethod} {context.Request.Url?.AbsolutePath} {reader.ReadToEnd()}: refused");
    }
    byte[] body = Encoding.UTF8.GetBytes("{\"message\":\"refused\"}");
    context.Response.StatusCode = 403;
    context.Response.ContentType = "application/json; charset=utf-8";
    context.Response.OutputStream.Write(body);
    context.Response.Close();
}
