/*
 * Tests PBEx's two send calls the way PowerBuilder makes them. Each call gets an output buffer
 * pre-filled with 64 spaces and an error buffer with 16, and a one-shot loopback listener echoes
 * back the Content-Type and body it received. Success expects 1 and the echo cut to the output
 * buffer's 64 characters; failure expects 0 and an error message of 16 characters.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;
using Xunit;

public class PBExTests
{
    [Fact]
    public void SendNetworkFormFieldsPostsUrlEncodedFields()
    {
        using (HttpListener listener = Echo(out string url))
        {
            Assert.Equal(1, SendForm(url, new string[] { "name", "Ann Lee", "city", "Zürich", "note", "x" }, out string output, out string error));
            // The echo is clipped at 64 characters: the 34-character content-type line plus 30
            // characters of body, so the note field falls outside.
            Assert.Equal("application/x-www-form-urlencoded\nname=Ann+Lee&city=Z%c3%bcrich&", output);
        }
    }

    [Fact]
    public void SendNetworkJSONPostsRecord()
    {
        using (HttpListener listener = Echo(out string url))
        {
            string json = "{\"name\":\"Zoë\",\"note\":\"" + new string('x', 99) + "\"}";
            Assert.Equal(1, Call((o, e) => PBEx.SendNetworkJSON(url, json, o, e), out string output, out string error));
            // The same 64-character limit applies: the 17-character "application/json\n" line
            // leaves room for 47 characters of the record.
            Assert.Equal(("application/json\n" + json).Substring(0, 64), output);
        }
    }

    [Fact]
    public void EmptyOrRefusedUrlGivesZeroAndMessage()
    {
        // An empty URL, and a port that was just free, so nothing listens and the connection is
        // refused.
        foreach (string url in new string[] { "", "http://127.0.0.1:" + FreePort() + "/" })
        {
            Assert.Equal(0, SendForm(url, new string[] { "a", "b" }, out string output, out string error));
            Assert.Equal(16, error.Length);
            Assert.Equal(0, Call((o, e) => PBEx.SendNetworkJSON(url, "{}", o, e), out output, out error));
            Assert.Equal(16, error.Length);
        }
    }

    private static int SendForm(string url, string[] fields, out string output, out string error)
    {
        // Holds one pointer per string, with names and values alternating, and fields.Length is
        // passed as the count.
        IntPtr array = Marshal.AllocHGlobal(IntPtr.Size * fields.Length);
        for (int i = 0; i < fields.Length; i++)
        {
            Marshal.WriteIntPtr(array, i * IntPtr.Size, Marshal.StringToHGlobalUni(fields[i]));
        }
        return Call((o, e) => PBEx.SendNetworkFormFields(url, array, fields.Length, o, e), out output, out error);
    }

    private static int Call(Func<IntPtr, IntPtr, int> send, out string output, out string error)
    {
        // 4096 bytes leaves room far past the 65 and 17 characters written, so any overrun is read
        // back rather than cut off.
        IntPtr outputBuffer = Marshal.AllocHGlobal(4096);
        IntPtr errorBuffer = Marshal.AllocHGlobal(4096);
        // Space(64) and Space(16), as PowerBuilder passes them; an overrun shows as longer text
        Marshal.Copy((new string(' ', 64) + "\0").ToCharArray(), 0, outputBuffer, 65);
        Marshal.Copy((new string(' ', 16) + "\0").ToCharArray(), 0, errorBuffer, 17);
        int result = send(outputBuffer, errorBuffer);
        output = Marshal.PtrToStringUni(outputBuffer);
        error = Marshal.PtrToStringUni(errorBuffer);
        return result;
    }

    private static int FreePort()
    {
        // Port 0 makes the system pick an unused port, which is released straight away so the
        // caller can bind it.
        TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return port;
    }

    private static HttpListener Echo(out string url)
    {
        url = "http://127.0.0.1:" + FreePort() + "/";
        HttpListener listener = new HttpListener();
        listener.Prefixes.Add(url);
        listener.Start();
        // Answers a single request on a background task; the using block in each test stops the
        // listener.
        Task.Run(() =>
        {
            HttpListenerContext context = listener.GetContext();
            byte[] head = Encoding.UTF8.GetBytes(context.Request.ContentType + "\n");
            context.Response.OutputStream.Write(head, 0, head.Length);
            context.Request.InputStream.CopyTo(context.Response.OutputStream);
            context.Response.Close();
        });
        return listener;
    }
}
