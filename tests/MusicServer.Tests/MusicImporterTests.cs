using System.Linq;
using Server.Database;
using Xunit;

namespace Server.Tests
{
    public class MusicImporterTests
    {
        public MusicImporterTests()
        {
            Library.ResetDatabase();
        }

        [Fact]
        public void ScanAddsTracksAlbumsArtistsAndLinks()
        {
            string first = Library.NewFolder(), second = Library.NewFolder();
            string one = Library.WriteMp3(first, "one.mp3", "Artist A", "Album X", "Song One", 1, 40);
            Library.WriteMp3(first, "two.mp3", "Artist B", "Album X", "Song Two", 2);
            Library.WriteMp3(second, "three.mp3", "Artist A", "Album Y", "Song Three", 1);

            Library.Import(first, second);

            using (var db = new MusicDBDataContext())
            {
                Assert.Equal(3, db.Tracks.Count());
                var track = db.Tracks.Single(t => t.Name == "Song One");
                Assert.Equal(1, track.Number);
                Assert.Equal(one, track.FileName);
                Assert.InRange(track.Duration, 10000000L, 11000000L);
                Assert.Equal("Artist A", track.Artist.Name);
                Assert.Equal(new[] { "Album X", "Album Y" }, db.Albums.Select(a => a.Name).OrderBy(n => n).ToArray());
                Assert.Equal(2, db.Artists.Count());
                var albumX = db.Albums.Single(a => a.Name == "Album X");
                Assert.Equal(new[] { "Artist A", "Artist B" }, albumX.AlbumArtists.Select(aa => aa.Artist.Name).OrderBy(n => n).ToArray());
                Assert.Equal(3, db.AlbumArtists.Count());
            }
        }
    }
}
