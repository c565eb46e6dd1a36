/*
 * Starts the server's Host on a free local port and checks its HTTP GET routes, its SOAP GetAlbums
 * search, and stopping and restarting, against a database reset and filled for each test. Requests
 * go through one HttpClient with proxy use off, or through a WCF channel. Each served request is
 * expected to raise exactly one audit line: OnAuditMessage collects lines from the static AuditLog
 * event and TakeAuditLine consumes them one at a time. The constructor subscribes and Dispose
 * unsubscribes, so lines from one test never reach another test's list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Server.Database;
using Server.Process;
using Server.Properties;
using Server.Service;
using Xunit;

namespace Server.Tests
{
    public class WebServiceTests : IDisposable
    {
        /// <summary>
        /// With the proxy off, requests to the local host go straight to the test server.
        /// </summary>
        private readonly HttpClient client = new HttpClient(new HttpClientHandler { UseProxy = false });
        /// <summary>
        /// Filled from the audit event, which may fire on service threads, hence every access is
        /// under a lock on this list.
        /// </summary>
        private readonly List<string> audit = new List<string>();

        public WebServiceTests()
        {
            Library.ResetDatabase();
            AuditLog.NewAuditMessage += OnAuditMessage;
        }

        public void Dispose()
        {
            AuditLog.NewAuditMessage -= OnAuditMessage;
            client.Dispose();
        }

        [Fact]
        public async Task GetRoutesAnswerWithBodyTypeAndAuditLineAndUnknownIdsWithNotFound()
        {
            string folder = Library.NewFolder();
            // The ampersand in the album name checks escaping in the XML playlist; track numbers
            // are written out of file order so ordering by number can be seen.
            string song = Library.WriteMp3(folder, "a.mp3", "Artist", "Album & Co", "Second", 2, 10);
            Library.WriteMp3(folder, "b.mp3", "Artist", "Album & Co", "Third", 3, 30);
            Library.WriteMp3(folder, "c.mp3", "Artist", "Album & Co", "First", 1, 20);
            Library.Import(folder);
            int albumId, songId;
            List<int> ids;
            using (var db = new MusicDBDataContext())
            {
                albumId = db.Albums.Single().Id;
                songId = db.Tracks.Single(t => t.FileName == song).Id;
                // Track ids in track-number order, matching the order expected for the playlist
                // entries.
                ids = db.Tracks.OrderBy(t => t.Number).Select(t => t.Id).ToList();
            }

            using (var host = StartHost())
            {
                // Static files are served from the program's base directory and compared byte for
                // byte.
                Func<string, byte[]> programFile = name => File.ReadAllBytes(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, name));
                Assert.Equal(programFile("crossdomain.xml"), await Get(host, "crossdomain.xml", "text/xml", Resources.Session_GetPolicy));
                Assert.Equal(programFile("JukeBox.html"), await Get(host, "JukeBox.html", "text/html", Resources.Session_GetHtmlPage));
                Assert.Equal(programFile("SilverlightClient.xap"), await Get(host, "SilverlightClient.xap", "application/octet-stream", Resources.Session_GetClient));
                Assert.Equal(File.ReadAllBytes(song), await Get(host, "song?id=" + songId, "audio/mpeg", string.Format(Resources.Session_GetTrack, songId)));

                // The base path goes out escaped as a query value and is expected back unchanged
                // in the playlist's BASE element.
                string basePath = new Uri(host.ServiceUri, "music/").ToString();
                byte[] wax = await Get(host, "albumplaylist.wax?id=" + albumId + "&base=" + Uri.EscapeDataString(basePath), "audio/x-ms-wax", string.Format(Resources.Session_GetAlbumPlaylist, albumId));
                var playlist = XDocument.Load(new MemoryStream(wax)).Root;
                Assert.Equal(basePath, (string)playlist.Element("BASE").Attribute("HREF"));
                Assert.Equal("Album & Co", (string)playlist.Element("TITLE"));
                // Entries follow track number, First(1), Second(2), Third(3), not the a, b, c
                // order in which the files were written.
                Assert.Equal(new[] { "First", "Second", "Third" }, playlist.Elements("ENTRY").Select(e => (string)e.Element("TITLE")));
                Assert.Equal(ids.Select(id => "song?id=" + id), playlist.Elements("ENTRY").Select(e => (string)e.Element("REF").Attribute("href")));

                // The database holds one album and ids.Max() is the highest track id, so both ids
                // point at nothing and each request should answer 404.
                foreach (string path in new[] { "albumplaylist.wax?id=" + (albumId + 1) + "&base=x", "song?id=" + (ids.Max() + 1) })
                {
                    using (var response = await client.GetAsync(new Uri(host.ServiceUri, path)))
                    {
                        Assert.Equal(HttpStatusCode.NotFound, response.StatusCode);
                    }
                }
            }
        }

        [Fact]
        public void GetAlbumsFindsByAlbumOrArtistNameOrderedByNameAndPages()
        {
            string folder = Library.NewFolder();
            Library.WriteMp3(folder, "1.mp3", "John Coltrane", "Giant Steps", "Naima", 1);
            Library.WriteMp3(folder, "2.mp3", "Miles Davis", "Kind of Blue", "So What", 1);
            Library.WriteMp3(folder, "3.mp3", "John Coltrane", "Kind of Blue", "Blue in Green", 2);
            Library.WriteMp3(folder, "4.mp3", "John Coltrane", "Blue Train", "Locomotion", 1);
            Library.WriteMp3(folder, "5.mp3", "The Beatles", "Abbey Road", "Something", 1);
            Library.Import(folder);

            using (var host = StartHost())
            {
                var binding = new BasicHttpBinding { UseDefaultWebProxy = false };
                // The SOAP endpoint sits under the service URI at "SilverJukeBoxServer", reached
                // over plain BasicHttpBinding without the default proxy.
                var factory = new ChannelFactory<IJukeBoxServer>(binding, new EndpointAddress(new Uri(host.ServiceUri, "SilverJukeBoxServer")));
                try
                {
                    var server = factory.CreateChannel();
                    Func<string, int, int, string> search = (text, skip, count) =>
                    {
                        var result = server.GetAlbums(text, skip, count);
                        // Each result echoes the requested skip; the returned string packs the
                        // total and the page's album names for compact asserts.
                        Assert.Equal(skip, result.SkipCount);
                        return result.TotalCount + ": " + string.Join(", ", result.Albums.Select(a => a.Name));
                    };

                    // "Blue" matches two album names, sorted by name; the search also raises one
                    // audit line carrying the search text.
                    Assert.Equal("2: Blue Train, Kind of Blue", search("Blue", 0, 10));
                    Assert.Equal("127.0.0.1 " + string.Format(Resources.Session_GetAlbums, "Blue"), TakeAuditLine());
                    // Text matches artist names as well, ignoring case: three albums hold a track
                    // by that artist.
                    Assert.Equal("3: Blue Train, Giant Steps, Kind of Blue", search("COLTRANE", 0, 10));
                    Assert.Equal("4: Abbey Road, Blue Train, Giant Steps, Kind of Blue", search(string.Empty, 0, 10));
                    // Skipping 1 of the four sorted albums and taking 2 gives Blue Train and Giant
                    // Steps, while TotalCount still counts all four matches before paging.
                    Assert.Equal("4: Blue Train, Giant Steps", search(string.Empty, 1, 2));
                    // Skipping 2 of the three matches leaves one album, even though the count asks
                    // for 5.
                    Assert.Equal("3: Kind of Blue", search("coltrane", 2, 5));
                    // An album holding tracks by two artists lists both of them.
                    var artists = server.GetAlbums("kind", 0, 1).Albums.Single().Artists.Select(a => a.Name).OrderBy(n => n);
                    Assert.Equal(new[] { "John Coltrane", "Miles Davis" }, artists);
                }
                finally
                {
                    // Abort tears the factory down at once, without the graceful close that could
                    // throw during cleanup.
                    factory.Abort();
                }
            }
        }

        [Fact]
        public async Task StopEndsServingAndStartOnTheSamePortServesAgain()
        {
            using (var host = StartHost())
            {
                // After Stop nothing answers on the port, so the request is expected to fail with
                // an HttpRequestException.
                host.Stop();
                await Assert.ThrowsAsync<HttpRequestException>(() => client.GetAsync(new Uri(host.ServiceUri, "crossdomain.xml")));
                // Restarting the same Host object reuses its ServerPort, so the same URI must
                // serve again.
                Start(host);
                await Get(host, "crossdomain.xml", "text/xml", Resources.Session_GetPolicy);
            }
        }

        private static Host StartHost()
        {
            // Plain HTTP without authentication lets the HttpClient call the service without
            // certificates or credentials.
            var host = new Host { ServerPort = Library.FreePort(), IsHttpsEnabled = false, IsRequiringAuthentication = false };
            Start(host);
            return host;
        }

        /// <summary>
        /// Starts the host on a thread of its own: Mono's WCF leaves its help page listener's transaction as the
        /// opening thread's ambient one, and Stop completes it, which fails that thread's later queries.
        /// </summary>
        private static void Start(Host host)
        {
            bool started = false;
            // The lambda writes started on the other thread; Join returns only after that thread
            // ends, so the write is seen by the assert.
            var thread = new Thread(() => started = host.Start());
            thread.Start();
            thread.Join();
            Assert.True(started);
        }

        /// <summary>
        /// Checks status, media type and the one audit line for the request, then returns the body
        /// for the caller to compare.
        /// </summary>
        private async Task<byte[]> Get(Host host, string path, string contentType, string auditMessage)
        {
            using (var response = await client.GetAsync(new Uri(host.ServiceUri, path)))
            {
                Assert.Equal(HttpStatusCode.OK, response.StatusCode);
                Assert.Equal(contentType, response.Content.Headers.ContentType.MediaType);
                // Mono's WCF gives GET requests no RemoteEndpointMessageProperty, hence no client address.
                Assert.Contains(TakeAuditLine(), new[] { "127.0.0.1 " + auditMessage, auditMessage });
                return await response.Content.ReadAsByteArrayAsync();
            }
        }

        private string TakeAuditLine()
        {
            lock (audit)
            {
                // Single fails when no line or more than one line arrived since the last take, so
                // every request must raise exactly one audit line; clearing readies the list for
                // the next check.
                string line = audit.Single();
                audit.Clear();
                return line.Substring(line.IndexOf("] ", StringComparison.Ordinal) + 2);
            }
        }

        private void OnAuditMessage(object sender, AuditLogEventArgs e)
        {
            lock (audit)
            {
                audit.Add(e.Line);
            }
        }
    }
}
