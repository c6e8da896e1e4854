/*
 * Runs a single instance of a Windows Forms app, guarded by a named mutex, and keeps app-wide
 * state in static fields that other code reads.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;
using DeviceId;

namespace RaltaBex
{
    static class Program
    {
        public static readonly string Name = "RaltaBex";
        static readonly Mutex mutex = new Mutex(true, "{9C45360E-6FBF-40D2-A617-BA931E2B3C31}");
        public static List<string> printers = new List<string>();
        /// <summary>
        /// A hardware-derived id, built by DeviceIdBuilder from the machine name, drive serial,
        /// processor and motherboard ids, then passed through Functions.CreateMD5.
        /// </summary>
        public static string DeviceId = Functions.CreateMD5(new DeviceIdBuilder()
            .AddMachineName()
            .AddSystemDriveSerialNumber()
            .AddProcessorId()
            .AddMotherboardSerialNumber()
            .ToString());
        public static string UserName = "";
        public static string SavePath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
        public static FormMain formMain;

        [STAThread]
        static void Main()
        {
            // A zero timeout tests the mutex without blocking, so a second process goes straight
            // to the else branch.
            if (mutex.WaitOne(TimeSpan.Zero, true))
            {
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);

                formMain = new FormMain();
                // No form is passed, so the loop ends only when Application.Exit or ExitThread is
                // called.
                Application.Run();

                mutex.ReleaseMutex();
            }
            else
            {
                MessageBox.Show("Błąd: Aplikacja jest już uruchomiona.", Name);
                Application.Exit(); 
            }
        }
    }
}
