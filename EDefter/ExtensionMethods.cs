/*
 * Adds two extension helpers. One serializes any value to an XML string and the other runs a
 * command line through /bin/bash and captures its output. Serialization never throws: a null input
 * and a failed serialization both yield an empty string, and only the failure is logged.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using EDefter.Helper;
using RalraTec;

namespace EDefter
{
    public static class ExtensionMethods
    {
        public static string SerializeToXml<T>(this T value)
        {
            if (value == null)
            {
                return string.Empty;
            }
            try
            {
                var xmlserializer = new XmlSerializer(typeof(T));
                var stringWriter = new Utf8StringWriter();
                using (var writer = XmlWriter.Create(stringWriter))
                {
                    xmlserializer.Serialize(writer, value);
                    return stringWriter.ToString();
                }
            }
            catch (Exception ex)
            {
                pLogger.EXCEPTION(ex);
                return string.Empty;
            }
        }

        public static string Bash(this string cmd)
        {
            // Double quotes are backslash-escaped so the command still fits inside the -c "..."
            // wrapper. For example, echo "hi" becomes echo \"hi\".
            var escapedArgs = cmd.Replace("\"", "\\\"");

            using var process = new Process()
            {
                StartInfo = new ProcessStartInfo
                {
                    FileName = "/bin/bash",
                    Arguments = $"-c \"{escapedArgs}\"",
                    RedirectStandardOutput = true,
                    UseShellExecute = false,
                    CreateNoWindow = true,
                }
            };
            process.Start();
            // Standard output is read to the end before WaitForExit, so a command that fills the
            // output pipe is drained rather than left waiting for a reader.
            string result = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            // Trimming drops the trailing newline most commands print, so a single-line result
            // comes back as a bare value.
            return result.Trim();
        }
    }
}
