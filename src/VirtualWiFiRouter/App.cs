/*
 * Starts the WPF application: Main shows a splash screen, builds App, sets the startup page and
 * runs the message loop. The App constructor first enforces a single running instance through a
 * named mutex, exiting at once if another instance holds it. It then hooks assembly resolution so
 * that certain dependencies can be loaded from resources embedded in the executable instead of
 * from files on disk.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;

namespace VirtualWiFiRouter
{
    public sealed class App : Application
    {
        private Mutex instanceMutex;

        public App()
        {
            try
            {
                // OpenExisting throws when no mutex of that name exists, which leaves
                // instanceMutex null and marks this as the first instance.
                instanceMutex = Mutex.OpenExisting(StringLookup.ag(-1933401492));
            }
            catch (WaitHandleCannotBeOpenedException)
            {
            }
            if (instanceMutex == null)
            {
                // Creating and then releasing the mutex keeps it alive while this handle stays
                // open in the field, so later launches find it by name.
                instanceMutex = new Mutex(true, StringLookup.ag(-1933401492));
                GC.KeepAlive(instanceMutex);
                instanceMutex.ReleaseMutex();
            }
            else
            {
                // Another instance already exists, so the handle is closed and the process ends
                // before any window is created.
                instanceMutex.Close();
                Environment.Exit(0);
            }
            AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(CurrentDomain_AssemblyResolve);
        }

        private static Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            // Only requests whose names start with one of two prefixes are served here; returning
            // null lets the runtime report its normal load failure for all others.
            if (!args.Name.StartsWith(StringLookup.ag(-1933401484)) && !args.Name.StartsWith(StringLookup.ag(-1933401508)))
            {
                return null;
            }

            Assembly executingAssembly = Assembly.GetExecutingAssembly();
            string assemblyFileName = args.Name.Substring(0, args.Name.IndexOf(',')) + StringLookup.ag(-1933401558);
            IEnumerable<string> names =from str in executingAssembly.GetManifestResourceNames()
                                       where str.EndsWith(assemblyFileName)
                                       select str;
            if (names.Count<string>() > 0)
            {
                string name = names.First<string>();
                using (Stream manifestResourceStream = executingAssembly.GetManifestResourceStream(name))
                {
                    if (manifestResourceStream == null)
                    {
                        return null;
                    }
                    byte[] buffer = new byte[manifestResourceStream.Length];
                    manifestResourceStream.Read(buffer, 0, buffer.Length);
                    return Assembly.Load(buffer);
                }
            }
            return null;
        }

        [DebuggerNonUserCode]
        public void ConfigureStartupUri()
        {
            this.StartupUri = new Uri(StringLookup.ag(-1933401563), UriKind.Relative);
        }

        [STAThread]
        [DebuggerNonUserCode]
        public static void Main()
        {
            // Passing true makes the splash close automatically once the first window appears.
            SplashScreen splashScreen = new SplashScreen(StringLookup.ag(-1933401589));
            splashScreen.Show(true);
            App app = new App();
            app.ConfigureStartupUri();
            app.Run();
        }
    }
}
