/*
 * Provides two disposable helpers for tests. UninstallEntries writes Uninstall keys for a scan to
 * find and deletes them afterwards. ManifestServer answers every HTTP request on a loopback port
 * with its current Body. Tests use both in using blocks so nothing outlives a test.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Microsoft.Win32;
using Xunit;

// The scans read the whole registry, so tests that add Uninstall entries must not overlap.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace NorteZo.Tests
{
    /// <summary>
    /// Adds Uninstall entries to Mono's registry and removes them again on Dispose.
    /// </summary>
    internal sealed class UninstallEntries : IDisposable
    {
        /// <summary>
        /// Relative to the hive passed to Add, so the same path serves both HKCU and HKLM. The
        /// "NorteZoTest-" prefix keeps the keys apart from real entries.
        /// </summary>
        private const string UninstallPath = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\";
        private readonly List<KeyValuePair<RegistryKey, string>> added = new List<KeyValuePair<RegistryKey, string>>();

        /// <summary>A null version leaves DisplayVersion out.</summary>
        public void Add(RegistryKey root, string sub, string displayName, string version)
        {
            string path = UninstallPath + "NorteZoTest-" + sub;
            // Recorded before the key is created, so Dispose removes it even if writing a value
            // throws.
            added.Add(new KeyValuePair<RegistryKey, string>(root, path));
            using (RegistryKey k = root.CreateSubKey(path))
            {
                k.SetValue("DisplayName", displayName);
                if (version != null) k.SetValue("DisplayVersion", version);
            }
        }

        public void Dispose()
        {
            // The false argument makes an already-missing key no error, so a key that failed to be
            // created does not stop the others from being removed.
            foreach (var e in added) e.Key.DeleteSubKeyTree(e.Value, false);
        }
    }

    /// <summary>
    /// Serves Body as the manifest on a loopback HttpListener until disposed.
    /// </summary>
    internal sealed class ManifestServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        public readonly string Url;
        /// <summary>
        /// Volatile so a change made on the test thread is seen by the listener thread on its next
        /// request.
        /// </summary>
        public volatile string Body;

        public ManifestServer(string body)
        {
            Body = body;
            // HttpListener prefixes must end in "/"; every path below it gets the same Body.
            Url = "http://127.0.0.1:" + FreePort() + "/";
            listener.Prefixes.Add(Url);
            listener.Start();
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        // GetContext blocks until a request arrives. After Close it throws, which
                        // ends the loop through the catch.
                        HttpListenerContext ctx = listener.GetContext();
                        // Body is read per request, so a changed Body applies from the next
                        // request on.
                        byte[] bytes = Encoding.UTF8.GetBytes(Body);
                        ctx.Response.ContentType = "application/json";
                        ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
                        ctx.Response.Close();
                    }
                }
                catch { /* listener stopped */ }
            }) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Binding to port 0 lets the system pick a free port. The listener is stopped before
        /// returning, so the port is free but not held.
        /// </summary>
        public static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        public void Dispose()
        {
            listener.Close();
        }
    }
}
