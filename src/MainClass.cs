/*
 * Polls the server once per Quartz firing and carries out the print job it returns. Every tenth
 * run it also compares the installed printers with the last list it reported and posts the new
 * list on a change. A raw job goes straight to the printer as bytes. Any other job is written to
 * SavePath, printed by SumatraPDF and then deleted. The static fields are shared by all firings,
 * and the count guard lets only one run work at a time.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using DeviceId;
using System.Drawing.Printing;
using Newtonsoft.Json;
using System.Configuration;
using Quartz;
using System.Timers;
using RawPrint;
using Quartz.Impl;

namespace RaltaBex
{
    class MainClass : IJob
    {
        /// <summary>
        /// Reentrancy guard: 0 when idle, 1 while a run is working.
        /// </summary>
        public static int count = 0;
        /// <summary>
        /// Run counter for the printer check; 0 forces a check on the next run.
        /// </summary>
        public static int seconds = 0;
        public Task Execute(IJobExecutionContext context)
        {
            // Only the firing that swaps 0 for 1 does any work; a firing that arrives while
            // another is still printing returns at once.
            if (Interlocked.CompareExchange(ref count, 1, 0) == 0)
            {
                try
                {
                    // Starting from 0, a check runs and the counter is set to 1; nine runs then
                    // raise it to 10, so the check repeats every tenth run.
                    if (seconds % 10 == 0)
                    {
                        List<string> current_printers = new List<string>();
                        foreach (String printer in PrinterSettings.InstalledPrinters)
                        {
                            current_printers.Add(printer);
                        }
                        // Both lists are sorted first, so a different order of the same printers
                        // does not count as a change.
                        if (!current_printers.OrderBy(m => m).SequenceEqual(Program.printers.OrderBy(m => m)))
                        {
                            // The stored list is replaced before the POST, so the next check
                            // compares against this list whatever the server answered.
                            Program.printers = current_printers;
                            dynamic body = new Newtonsoft.Json.Linq.JObject();
                            body.hash = Program.DeviceId;
                            body.name = Environment.MachineName;
                            body.printers = new Newtonsoft.Json.Linq.JArray(Program.printers);

                            Functions.API("computer", RestSharp.Method.POST, body);
                        }
                        seconds = 1;
                    }
                    else
                    {
                        seconds += 1;
                    }
                    // The job fetch runs on every firing; a null result, such as a 204 when the
                    // queue is empty, ends the run.
                    var result = Functions.API("getjobs/" + Program.DeviceId, RestSharp.Method.GET, null);
                    if (result != null)
                    {
                        dynamic order = JsonConvert.DeserializeObject(result.Content);

                        string type = order.type;
                        string title = order.title;
                        // Only the last path segment is kept, so a title such as "a/b/doc.pdf" is
                        // saved as SavePath\doc.pdf.
                        string fileName = Path.GetFileName(title);
                        string path = Program.SavePath + @"\" + fileName;
                        byte[] data = Convert.FromBase64String((string)order.content);
                        if (type == "raw")
                        {
                            RawPrint.IPrinter printer = new RawPrint.Printer();
                            // The bytes are sent unchanged to the named printer; path serves only
                            // as the job's document name.
                            printer.PrintRawStream((string)order.printer, new MemoryStream(data), path, false);
                        }
                        else
                        {
                            // A name like ".." would point at SavePath's parent; throwing here
                            // still releases the guard through the finally block.
                            if (string.IsNullOrEmpty(fileName) || fileName == "." || fileName == "..")
                            {
                                throw new InvalidDataException("Invalid job title: " + title);
                            }

                            // FileMode.Create overwrites a file left by an earlier job with the
                            // same name.
                            using (FileStream fs = new FileStream(path, FileMode.Create, FileAccess.Write))
                            {
                                fs.Write(data, 0, data.Length);
                                fs.Close();
                            }

                            string ConfigKey = order.printer;
                            // The printer name is also looked up as an appSettings key for
                            // SumatraPDF print settings, with "scale" when there is no entry.
                            string config = ConfigurationManager.AppSettings[ConfigKey] ?? "scale";
                            // Quotes are removed because the name is placed inside a quoted
                            // command-line argument.
                            string printerArgument = ConfigKey?.Replace("\"", "");


                            Process process = new Process();
                            process.StartInfo.FileName = Application.StartupPath + "\\SumatraPDF.exe";
                            process.StartInfo.UseShellExecute = true;
                            process.StartInfo.CreateNoWindow = true;
                            process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;

                            process.StartInfo.Arguments = "-print-to \"" + printerArgument + "\" -exit-when-done \"" + path + "\" -silent -print-settings " + config;
                            process.Start();
                            // Waiting keeps the guard held until SumatraPDF exits, so the file is
                            // not deleted while it is being printed.
                            process.WaitForExit();
                            process.Close();

                            if (File.Exists(path))
                            {
                                File.Delete(path);
                            }
                        }
                    }
                }
                finally
                {
                    // Resets the guard to 0 even when the job throws, so the next firing can run.
                    Interlocked.Decrement(ref count);
                }
            }

            return Task.CompletedTask;
        }
    }
}
