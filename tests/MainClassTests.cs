/*
 * Tests MainClass against a local HTTP server that stands at the configured server address.
 * FakeServer records each posted computer body and counts job fetches, serving one queued job per
 * fetch or 204 when the queue is empty. Most tests call Execute directly, with seconds set to 1 so
 * that only the job fetch runs. A print counts as done when the file under /tmp/printers named
 * after the printer holds exactly the job's bytes. The document test instead starts the whole
 * agent as a separate process and waits for its scheduler to print.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using Newtonsoft.Json.Linq;
using Xunit;

namespace RaltaBex.Tests
{
    // Stands at the App.config address in the print server's place: records what the agent sends, serves queued jobs.
    class FakeServer : IDisposable
    {
        readonly HttpListener listener = new HttpListener();
        public readonly List<JObject> Computers = new List<JObject>();
        public readonly Queue<object> Jobs = new Queue<object>();
        /// <summary>
        /// Raised under the lock before the response is closed, so the count is current once the
        /// agent's synchronous request returns.
        /// </summary>
        public int Fetches;

        public FakeServer()
        {
            listener.Prefixes.Add(ConfigurationManager.AppSettings["server"]);
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = listener.GetContext(); } catch (HttpListenerException) { return; }
                lock (this)
                {
                    // Every POST is taken as a computer registration, whatever its path.
                    if (context.Request.HttpMethod == "POST")
                    {
                        Computers.Add(JObject.Parse(new StreamReader(context.Request.InputStream).ReadToEnd()));
                    }
                    else if (context.Request.Url.AbsolutePath == "/getjobs/" + Program.DeviceId)
                    {
                        Fetches++;
                        if (Jobs.Count > 0)
                        {
                            var body = new StreamWriter(context.Response.OutputStream);
                            // Serialized with status 200, which Functions.API passes on as a
                            // result.
                            body.Write(JObject.FromObject(Jobs.Dequeue()));
                            body.Flush();
                        }
                        else context.Response.StatusCode = 204;
                    }
                }
                // Requests matching neither branch still get an empty 200 response.
                context.Response.Close();
            }
        }

        public void Dispose() => listener.Close();
    }

    public class MainClassTests : IDisposable
    {
        readonly FakeServer server = new FakeServer();

        public MainClassTests()
        {
            // 1 % 10 is not 0, so a run skips the printer check unless a test sets seconds to 0.
            MainClass.seconds = 1;
        }

        public void Dispose() => server.Dispose();

        /// <summary>
        /// Execute never uses its context, and it works synchronously, so its side effects are done
        /// when Run returns.
        /// </summary>
        static void Run() => new MainClass().Execute(null);

        static void WaitFor(Func<bool> condition)
        {
            // Polls up to 100 times at 200 ms, about 20 seconds, then asserts with one final
            // check.
            for (int i = 0; i < 100 && !condition(); i++) Thread.Sleep(200);
            Assert.True(condition());
        }

        static bool Printed(string printer, byte[] data)
        {
            string output = "/tmp/printers/" + printer;
            return File.Exists(output) && File.ReadAllBytes(output).SequenceEqual(data);
        }

        [Fact]
        public void RegistersOnlyWhenPrintersChange()
        {
            Program.printers = new List<string>();
            // With the stored list empty, this check differs from the installed printers and
            // posts; the second check at 0 finds equal lists and posts nothing.
            MainClass.seconds = 0;
            Run();
            MainClass.seconds = 0;
            Run();

            JObject computer = Assert.Single(server.Computers);
            Assert.Equal(Program.DeviceId, (string)computer["hash"]);
            Assert.Equal(Environment.MachineName, (string)computer["name"]);
            Assert.Equal(PrinterSettings.InstalledPrinters.Cast<string>().OrderBy(p => p), computer["printers"].Values<string>().OrderBy(p => p));
            // Each run fetches jobs whether or not it checked printers.
            Assert.Equal(2, server.Fetches);
        }

        [Fact]
        public void RawJobReachesPrinterUnchanged()
        {
            // Sixteen random bytes, so a match cannot come from an earlier run's output.
            byte[] data = Guid.NewGuid().ToByteArray();
            server.Jobs.Enqueue(new { type = "raw", title = "label.zpl", printer = "Labels", content = Convert.ToBase64String(data) });
            Run();
            // The raw job is handed to lp, which prints after Run returns, so the test polls.
            WaitFor(() => Printed("Labels", data));
        }

        [Fact]
        public void DocumentJobIsPrintedBySumatraAndDeleted()
        {
            byte[] data = System.Text.Encoding.ASCII.GetBytes("%PDF-1.1 " + Guid.NewGuid());
            server.Jobs.Enqueue(new { type = "pdf", title = "doc.pdf", printer = "Office", content = Convert.ToBase64String(data) });
            string directory = AppDomain.CurrentDomain.BaseDirectory;
            using (Process agent = Process.Start(new ProcessStartInfo("mono", "RaltaBex.exe") { WorkingDirectory = directory, UseShellExecute = false }))
            {
                try
                {
                    WaitFor(() => Printed("Office", data));
                    // The saved copy in SavePath must be gone once SumatraPDF has exited.
                    WaitFor(() => !File.Exists(Path.Combine(Program.SavePath, "doc.pdf")));
                }
                finally
                {
                    // Kill runs even when an assertion fails, so the agent does not outlive the
                    // test.
                    agent.Kill();
                }
            }
        }

        [Fact]
        public void BadTitleIsRefusedAndNextRunFetches()
        {
            // An empty content decodes to an empty array, so the exception comes from the title
            // check.
            server.Jobs.Enqueue(new { type = "pdf", title = "..", printer = "Office", content = "" });
            Assert.Throws<InvalidDataException>(() => Run());
            // The second run fetches again only because the finally block cleared the guard after
            // the throw.
            Run();
            Assert.Equal(2, server.Fetches);
        }
    }
}
