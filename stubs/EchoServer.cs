// Stand-in for the customer's web API that PBEx posts to. Listens on 127.0.0.1:PORT
// and answers every POST with 200 and the request's Content-Type, a newline and its body.
//   dotnet run stubs/EchoServer.cs -- PORT
using System.Net;
using System.Text;

HttpListener listener = new HttpListener();
listener.Prefixes.Add("http://127.0.0.1:" + args[0] + "/");
listener.Start();
while (true)
{
    HttpListenerContext context = listener.GetContext();
    byte[] head = Encoding.UTF8.GetBytes(context.Request.ContentType + "\n");
    context.Response.OutputStream.Write(head, 0, head.Length);
    context.Request.InputStream.CopyTo(context.Response.OutputStream);
    context.Response.Close();
}
