/*
 * Runs UpdateManager against an HttpListener on a free loopback port, which serves a version file
 * and a zip holding one SkeeBall.exe. The constructor points the shared settings at that server
 * and at a unique updates folder. The tests then check either the extracted build and the .lnk
 * shortcut written beside it, or that nothing was written. Serve reads latestVersion on every
 * request, so a test can change the advertised version before calling ApplyUpdate.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Assets.Core;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>
    /// UpdateManager against an update server on 127.0.0.1 that the test starts.
    /// </summary>
    public class UpdateTests : IDisposable
    {
        private readonly HttpListener server = new HttpListener();
        private readonly string address;
        private readonly string updates = Path.Combine(Support.Directory, "updates-" + Guid.NewGuid().ToString("N"));
        private string latestVersion = "2.0.0";

        public UpdateTests()
        {
            // Binding to port 0 lets the OS pick a free port. The probe is stopped again so the
            // HttpListener can take that port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            address = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/";
            probe.Stop();
            server.Prefixes.Add(address);
            server.Start();
            Task.Run(Serve);

            // The installed version is 1.0.0, so the default 2.0.0 on the server counts as newer.
            Application.version = "1.0.0";
            ConfigManager.Settings.UpdateDirectory = updates;
            ConfigManager.Settings.UpdateDownloadUri = address + "version.json";
        }

        public void Dispose()
        {
            server.Stop();
            // The download address is cleared because the settings outlive this test.
            ConfigManager.Settings.UpdateDownloadUri = null;
        }

        [Fact]
        public async Task ANewerVersionIsExtractedAndAShortcutToItsExeIsWritten()
        {
            // ApplyUpdate is expected to end in a Win32Exception. The assertions below check what
            // it left on disk before failing.
            await Assert.ThrowsAnyAsync<Win32Exception>(() => new UpdateManager().ApplyUpdate());

            string extracted = Path.GetFullPath(updates) + "\\2.0.0";
            Assert.Equal("new build", File.ReadAllText(Path.Combine(extracted, "SkeeBall.exe")));
            byte[] link = File.ReadAllBytes(Path.GetFullPath(extracted + "\\..\\SkeeBall.lnk"));
            // The shell link format starts with a 4-byte header size followed by the link class
            // identifier.
            Assert.Equal(new Guid("00021401-0000-0000-C000-000000000046"), new Guid(link.AsSpan(4, 16)));
            // Reads LocalBasePathOffset, which sits 16 bytes into a LinkInfo block assumed to
            // start right after the 0x4C-byte header. That holds only for a link with no target ID
            // list. The path is the zero-terminated string at that offset.
            int localBasePath = 0x4C + BitConverter.ToInt32(link, 0x4C + 16);
            string target = Encoding.Latin1.GetString(link, localBasePath, Array.IndexOf(link, (byte)0, localBasePath) - localBasePath);
            Assert.Equal(Path.GetFullPath(extracted + "\\SkeeBall.exe"), target);
        }

        [Theory]
        [InlineData("version.json", "1.0.0")]
        [InlineData("missing.json", "2.0.0")]
        public async Task TheSameVersionOrAFailedRequestWritesNothing(string versionFile, string version)
        {
            latestVersion = version;
            ConfigManager.Settings.UpdateDownloadUri = address + versionFile;
            await new UpdateManager().ApplyUpdate();
            // A version equal to Application.version, or a 404 for missing.json, must leave no
            // updates folder behind.
            Assert.Empty(Directory.GetFileSystemEntries(Support.Directory, Path.GetFileName(updates) + "*"));
        }

        private async Task Serve()
        {
            while (server.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await server.GetContextAsync();
                }
                catch (HttpListenerException)
                {
                    // Stop makes the pending GetContextAsync throw, which ends the loop.
                    return;
                }
                // Any other path gets a 404 with an empty body.
                byte[] body = context.Request.Url.AbsolutePath switch
                {
                    "/version.json" => Encoding.UTF8.GetBytes($"{{ \"LatestVersion\": \"{latestVersion}\", \"DownloadUri\": \"{address}update.zip\" }}"),
                    "/update.zip" => Zip(),
                    _ => null,
                };
                context.Response.StatusCode = body == null ? 404 : 200;
                await context.Response.OutputStream.WriteAsync(body ?? Array.Empty<byte>());
                context.Response.Close();
            }
        }

        private static byte[] Zip()
        {
            using var stream = new MemoryStream();
            // The archive must be disposed before ToArray so its entries and central directory are
            // in the stream.
            using (var zip = new ZipArchive(stream, ZipArchiveMode.Create))
            using (var writer = new StreamWriter(zip.CreateEntry("SkeeBall.exe").Open()))
            {
                writer.Write("new build");
            }
            return stream.ToArray();
        }
    }
}
