using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Server.Database;
using Server.Process;
using Server.Process.Amazon;
using Server.Properties;
using Xunit;

namespace Server.Tests
{
    public class AmazonWebServiceTests : IDisposable
    {
        // Communicate keeps its first client (and key) for the life of the process: one well-formed key throughout.
        private const string Key = "AKIAIOSFODNN7EXAMPLE";
        private readonly string oldCatalog = Environment.GetEnvironmentVariable("AMAZON_ECS_CATALOG");
        private readonly string catalog = Library.NewFolder();
        private readonly ConcurrentQueue<string> lines = new ConcurrentQueue<string>();

        public AmazonWebServiceTests()
        {
            Library.ResetDatabase();
            Environment.SetEnvironmentVariable("AMAZON_ECS_CATALOG", catalog);
            Settings.Default.AmazonAccessKeyId = string.Empty;
            AuditLog.NewAuditMessage += OnAuditLine;
            string music = Library.NewFolder();
            Library.WriteMp3(music, "one.mp3", "Artist A", "Album X", "Song One", 1);
            Library.WriteMp3(music, "two.mp3", "Artist B", "Album Y", "Song Two", 1);
            Library.Import(music);
        }

        public void Dispose()
        {
            AmazonWebService.Stop();
            AuditLog.NewAuditMessage -= OnAuditLine;
            Settings.Default.AmazonAccessKeyId = string.Empty;
            Environment.SetEnvironmentVariable("AMAZON_ECS_CATALOG", oldCatalog);
        }

        [Fact]
        public void SearchStoresMatchingArtAndGoesOnToAlbumsWithoutMatch()
        {
            byte[] image = { 0xFF, 0xD8, 1, 2, 3, 250 };
            File.WriteAllBytes(Path.Combine(catalog, "Artist A - Album X.jpg"), image);
            Settings.Default.AmazonAccessKeyId = Key;

            AmazonWebService.Start();

            WaitUntil(() => Albums().All(a => a.ArtRequested));
            var albums = Albums();
            Assert.Equal(image, albums.Single(a => a.Name == "Album X").Art.ToArray());
            Assert.Null(albums.Single(a => a.Name == "Album Y").Art);
            Assert.Single(lines, l => l.EndsWith(Resources.AmazonWebService_NoMatch));
        }

        [Fact]
        public void WithoutKeyNoAlbumIsSearched()
        {
            AmazonWebService.Start();

            Assert.Contains(lines, l => l.EndsWith(Resources.AmazonWebService_NoAmazonAccessKey));
            Thread.Sleep(2500);
            Assert.DoesNotContain(Albums(), a => a.ArtRequested);
        }

        [Fact]
        public void StopReturnsOnceTheRunningSearchOfALaterAlbumIsDone()
        {
            Settings.Default.AmazonAccessKeyId = Key;
            int search = 2;
            string searched = null;
            using (var started = new ManualResetEvent(false))
            {
                EventHandler<AuditLogEventArgs> slowSearch = (sender, e) =>
                {
                    string name = new[] { "Album X", "Album Y" }.FirstOrDefault(n => e.Line.Contains(n + "'"));
                    if (name != null && Interlocked.Decrement(ref search) == 0)
                    {
                        searched = name;
                        started.Set();
                        Thread.Sleep(500); // a slow request
                    }
                };
                AuditLog.NewAuditMessage += slowSearch;
                try
                {
                    AmazonWebService.Start();
                    Assert.True(started.WaitOne(TimeSpan.FromSeconds(30)), "The search did not start.");

                    AmazonWebService.Stop();

                    Assert.True(Albums().Single(a => a.Name == searched).ArtRequested, "Stop returned before the search was done.");
                }
                finally
                {
                    AuditLog.NewAuditMessage -= slowSearch;
                }
            }
        }

        [Fact]
        public void StopReturnsWhenTheArtDownloadFails()
        {
            string image = Path.Combine(catalog, "Artist A - Album X.jpg");
            File.WriteAllBytes(image, new byte[] { 0xFF, 0xD8 });
            Settings.Default.AmazonAccessKeyId = Key;
            EventHandler<AuditLogEventArgs> imageGone = (sender, e) =>
            {
                if (e.Line.EndsWith(Resources.AmazonWebService_DownloadingAlbumArt))
                {
                    File.Delete(image);
                }
            };
            AuditLog.NewAuditMessage += imageGone;
            try
            {
                AmazonWebService.Start();
                WaitUntil(() => lines.Any(l => l.EndsWith(Resources.AmazonWebService_DownloadingAlbumArt)));

                Assert.True(Task.Run(() => AmazonWebService.Stop()).Wait(TimeSpan.FromSeconds(30)), "Stop did not return after the download failed.");
            }
            finally
            {
                AuditLog.NewAuditMessage -= imageGone;
            }
        }

        private void OnAuditLine(object sender, AuditLogEventArgs e)
        {
            lines.Enqueue(e.Line);
        }

        private static Album[] Albums()
        {
            using (var db = new MusicDBDataContext())
            {
                return db.Albums.ToArray();
            }
        }

        private static void WaitUntil(Func<bool> condition)
        {
            var deadline = DateTime.UtcNow.AddSeconds(30);
            while (!condition())
            {
                Assert.True(DateTime.UtcNow < deadline, "Timed out waiting for the album art search.");
                Thread.Sleep(100);
            }
        }
    }
}
