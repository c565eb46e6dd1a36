using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Server.Database;
using Server.Process;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Server.Tests
{
    /// <summary>
    /// Test data: a new music database, and MP3 files in lower-case temporary folders.
    /// </summary>
    internal static class Library
    {
        /// <summary>
        /// Creates the music database anew, as App does when it is missing.
        /// </summary>
        public static void ResetDatabase()
        {
            File.Delete("MusicDB.sdf");
            using (var db = new MusicDBDataContext())
            {
                db.CreateDatabase();
            }
        }

        /// <summary>
        /// Gets a loopback port that nothing listens on.
        /// </summary>
        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public static string NewFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "musicserver-" + Guid.NewGuid().ToString("n"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>
        /// Writes an MP3 file of silent frames (0.026 s each), tagged unless the title is null.
        /// </summary>
        public static string WriteMp3(string folder, string name, string artist, string album, string title, uint number, int frames = 40)
        {
            string path = Path.Combine(folder, name);
            var frame = new byte[417];
            frame[0] = 0xFF;
            frame[1] = 0xFB;
            frame[2] = 0x90;
            using (var stream = File.Create(path))
            {
                for (int i = 0; i < frames; i++)
                {
                    stream.Write(frame, 0, frame.Length);
                }
            }

            if (title != null)
            {
                using (var file = TagLib.File.Create(path))
                {
                    file.Tag.Performers = new[] { artist };
                    file.Tag.Album = album;
                    file.Tag.Title = title;
                    file.Tag.Track = number;
                    file.Save();
                }
            }

            return path;
        }

        /// <summary>
        /// Scans the folders as MusicScanWindow does, and waits for the scan to complete.
        /// </summary>
        /// <returns>The progress reported, as "percentage: text".</returns>
        public static List<string> Import(params string[] folders)
        {
            var importer = new MusicImporter();
            var progress = new List<string>();
            using (var completed = new ManualResetEvent(false))
            {
                importer.ProgressChanged += (sender, e) => progress.Add(e.ProgressPercentage + ": " + e.UserState);
                importer.Completed += (sender, e) => completed.Set();
                importer.UpdateFromFoldersAsync(new ObservableCollection<string>(folders));
                Assert.True(completed.WaitOne(TimeSpan.FromMinutes(1)), "The scan did not complete.");
            }

            return progress;
        }
    }
}
