// Stand-in for the RawPrint package (Windows spooler): hands the bytes to CUPS with lp.
using System.Diagnostics;
using System.IO;

namespace RawPrint
{
    public interface IPrinter
    {
        void PrintRawStream(string printer, Stream stream, string documentName, bool paused);
    }

    public class Printer : IPrinter
    {
        /// <summary>
        /// paused is ignored, unlike RawPrint, which submits the job paused when it is true.
        /// </summary>
        public void PrintRawStream(string printer, Stream stream, string documentName, bool paused)
        {
            var info = new ProcessStartInfo("lp", "-d \"" + printer + "\" -o raw -t \"" + documentName + "\"");
            info.UseShellExecute = false;
            info.RedirectStandardInput = true;
            using (Process lp = Process.Start(info))
            {
                stream.CopyTo(lp.StandardInput.BaseStream);
                lp.StandardInput.Close();
                lp.WaitForExit();
            }
        }
    }
}
