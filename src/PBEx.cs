using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;

class PBEx
{
    /// <summary>
    /// Send form fields to URL via POST
    /// </summary>
    /// <param name="URL">URL that will accept POST form fields</param>
    /// <param name="Array">pbulong Pointer to array (PB Any[])</param>
    /// <param name="ArraySize">Number of elements in array</param>
    /// <param name="Output">Pointer to string buffer that will receive return text</param>
    /// <param name="ErrorOutput">Pointer to string buffer that will receive exception message (if an exception occurs)</param>
    /// <remarks>Output and ErrorOutput get at most as many characters as they held (Space(n))</remarks>
    /// <returns>Must be declared in PowerBuilder as int type</returns>
    public static int SendNetworkFormFields([MarshalAs(UnmanagedType.LPWStr)] string URL, IntPtr Array, int ArraySize, IntPtr Output, IntPtr ErrorOutput)
    {
        try
        {
            WebClient client = new WebClient();
            NameValueCollection l_FormFields = new NameValueCollection();

            string l_Name = "";
            byte[] response;

            for (int i = 0; i < ArraySize; i++)
            {
                // Array holds pointers to UTF-16 strings, read one pointer-sized slot at a time.
                IntPtr l_Current = (IntPtr)Marshal.PtrToStructure(Array, typeof(IntPtr));
                // Even slots are names and odd slots their values; a repeated name keeps its last
                // value, and a trailing name with no value is not sent.
                if (i % 2 == 0)
                    l_Name = Marshal.PtrToStringUni(l_Current);
                else
                    l_FormFields[l_Name] = Marshal.PtrToStringUni(l_Current);
                // Steps by IntPtr.Size, so the layout must match the process bitness.
                Array = new IntPtr(Array.ToInt64() + IntPtr.Size);
            }

            response = client.UploadValues(URL, "POST", l_FormFields);

            // The reply is always decoded as UTF-8, whatever charset the server declares.
            string returnText = Encoding.UTF8.GetString(response);

            // The appended terminator ends the string for the caller when the reply fits.
            byte[] outputBytes = Encoding.Unicode.GetBytes(returnText + "\0");
            // Capacity is taken from the caller's pre-filled text, two bytes per UTF-16 character,
            // so Space(10) allows 20 bytes and a 15-character reply (32 bytes with terminator) is
            // cut to its first 10 characters.
            Marshal.Copy(outputBytes, 0, Output, Math.Min(outputBytes.Length, Marshal.PtrToStringUni(Output).Length * 2));
            
            return 1;
        }
        catch (Exception ex)
        {
            byte[] exceptionBytes = Encoding.Unicode.GetBytes(ex.Message + "\0");
            // Same character limit as Output, applied to the ErrorOutput buffer.
            Marshal.Copy(exceptionBytes, 0, ErrorOutput, Math.Min(exceptionBytes.Length, Marshal.PtrToStringUni(ErrorOutput).Length * 2));

            return 0;
        }
    }

    /// <summary>
    /// Send a single JSON record via an HTTP POST
    /// </summary>
    /// <param name="URL">URL to Web API</param>
    /// <param name="JSON">JSON sent to the API (just one record)</param>
    /// <param name="Output">Pointer to string buffer that will receive return text in JSON format</param>
    /// <param name="ErrorOutput">Pointer to string buffer that will receive exception message (if an exception occurs)</param>
    /// <remarks>Output and ErrorOutput get at most as many characters as they held (Space(n))</remarks>
    /// <returns>Must be declared in PowerBuilder as int type</returns>
    public static int SendNetworkJSON([MarshalAs(UnmanagedType.LPWStr)] string URL, [MarshalAs(UnmanagedType.LPWStr)] string JSON, IntPtr Output, IntPtr ErrorOutput)
    {
        try
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(URL);
            request.ContentType = "application/json";
            request.Method = "POST";

            using (StreamWriter streamWriter = new StreamWriter(request.GetRequestStream()))
            {
                streamWriter.Write(JSON);
                streamWriter.Flush();
                streamWriter.Close();
            }
            // A non-success HTTP status throws here and is reported through ErrorOutput.
            HttpWebResponse httpResponse = (HttpWebResponse)request.GetResponse();
            using (StreamReader streamReader = new StreamReader(httpResponse.GetResponseStream()))
            {
                byte[] outputBytes = Encoding.Unicode.GetBytes(streamReader.ReadToEnd() + "\0");
                Marshal.Copy(outputBytes, 0, Output, Math.Min(outputBytes.Length, Marshal.PtrToStringUni(Output).Length * 2));
            }

            return 1;
        }
        catch (Exception ex)
        {
            byte[] exceptionBytes = Encoding.Unicode.GetBytes(ex.Message + "\0");
            Marshal.Copy(exceptionBytes, 0, ErrorOutput, Math.Min(exceptionBytes.Length, Marshal.PtrToStringUni(ErrorOutput).Length * 2));

            return 0;
        }
    }
}
