#:project ../src/PBEx.csproj
// Does PowerBuilder's part: lays the strings and buffers out in unmanaged memory
// as PowerBuilder passes them, calls PBEx, prints the result and the filled buffer.
//   dotnet run example/Example.cs -- URL NAME VALUE [NAME VALUE ...]
//   dotnet run example/Example.cs -- URL --json TEXT
using System;
using System.Runtime.InteropServices;

// 32000 blanks set how much text PBEx may write, as Space(32000) would.
IntPtr output = Marshal.StringToHGlobalUni(new string(' ', 32000));
IntPtr errorOutput = Marshal.StringToHGlobalUni(new string(' ', 32000));
int result;
if (args.Length == 3 && args[1] == "--json")
{
    result = PBEx.SendNetworkJSON(args[0], args[2], output, errorOutput);
}
else
{
    // One pointer per NAME and VALUE after the URL.
    IntPtr array = Marshal.AllocHGlobal(IntPtr.Size * (args.Length - 1));
    for (int i = 1; i < args.Length; i++)
    {
        Marshal.WriteIntPtr(array, (i - 1) * IntPtr.Size, Marshal.StringToHGlobalUni(args[i]));
    }
    result = PBEx.SendNetworkFormFields(args[0], array, args.Length - 1, output, errorOutput);
}
Console.WriteLine(result);
// 1 means success; any other result leaves the message in errorOutput.
Console.WriteLine(Marshal.PtrToStringUni(result == 1 ? output : errorOutput));
