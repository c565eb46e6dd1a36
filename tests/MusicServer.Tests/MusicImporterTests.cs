/*
 * Tests how MusicImporter turns folders of MP3 files into database rows: tracks, albums, artists
 * and the AlbumArtists links between them, read from the files' tags. Each test writes files with
 * Library.WriteMp3 into fresh folders, runs a scan through Library.Import or the importer itself,
 * and then queries MusicDBDataContext. Rescan tests import twice, changing or deleting files in
 * between, to check which rows are updated, kept or removed. A failing asynchronous scan is
 * checked through the importer's Completed event.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using Server.Database;
using Server.Process;
using Server.Properties;
using Xunit;

namespace Server.Tests
{
    public class MusicImporterTests
    {
        public MusicImporterTests()
        {
            // xUnit builds a new instance for every test, so this reset runs before each one and
            // every test starts from an empty database.
            Library.ResetDatabase();
        }

        [Fact]
        public void ScanAddsTracksAlbumsArtistsAndLinksAndReportsProgress()
        {
            string first = Library.NewFolder(), second = Library.NewFolder();
            string one = Library.WriteMp3(first, "one.mp3", "Artist A", "Album X", "Song One", 1, 40);
            // "artist b" and "ARTIST B" differ only in case; the asserts below expect a single
            // artist stored as "artist b", the spelling met first.
            Library.WriteMp3(first, "two.mp3", "artist b", "Album X", "Song Two", 2);
            Library.WriteMp3(second, "three.mp3", "ARTIST B", "Album Y", "Song Three", 1);

            var progress = Library.Import(first, second);

            // The first three reports are folder-level: with two folders, scanning reports 0 and
            // 50 (index times 100 divided by 2), then cleaning starts at 0.
            Assert.Equal(new[] { "0: " + Resources.MusicImporter_ScanningFolders, "50: " + Resources.MusicImporter_ScanningFolders, "0: " + Resources.MusicImporter_Cleaning }, progress.Take(3));
            // The remaining reports are per file: with three files, 0, 100/3 and 200/3 in integer
            // division give 0, 33 and 66.
            Assert.Equal(new[] { 0, 33, 66 }, progress.Skip(3).Select(p => int.Parse(p.Split(':')[0])));
            Assert.Contains(progress, p => p.EndsWith(": " + Resources.MusicImporter_ScanningMedia.Replace("{0}", "one.mp3")));
            using (var db = new MusicDBDataContext())
            {
                var track = db.Tracks.Single(t => t.Name == "Song One");
                Assert.Equal(1, track.Number);
                Assert.Equal(one, track.FileName);
                // Duration is stored in ticks, so the expected value is checked as a range of
                // ticks rather than an exact number.
                Assert.InRange(track.Duration, TimeSpan.FromSeconds(1.04).Ticks, TimeSpan.FromSeconds(1.06).Ticks);
                Assert.Equal("Artist A", track.Artist.Name);
                Assert.Equal(3, db.Tracks.Count());
                Assert.Equal(new[] { "Album X", "Album Y" }, db.Albums.Select(a => a.Name).OrderBy(n => n).ToArray());
                Assert.Equal(new[] { "Artist A", "artist b" }, db.Artists.Select(a => a.Name).OrderBy(n => n).ToArray());
                var albumX = db.Albums.Single(a => a.Name == "Album X");
                Assert.Equal(new[] { "Artist A", "artist b" }, albumX.AlbumArtists.Select(aa => aa.Artist.Name).OrderBy(n => n).ToArray());
                // Three links are expected: Album X with both artists, and Album Y with "artist b"
                // only.
                Assert.Equal(3, db.AlbumArtists.Count());
            }
        }

        [Fact]
        public void UntaggedFilesGetUnknownNamesAndCorruptFilesAreSkipped()
        {
            string folder = Library.NewFolder();
            Library.WriteMp3(folder, "untagged.mp3", null, null, null, 0);
            // Eight arbitrary bytes are not a readable MP3; the scan is expected to skip this file
            // without failing, which leaves two tracks.
            File.WriteAllBytes(Path.Combine(folder, "corrupt.mp3"), new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 });
            Library.WriteMp3(folder, "tagged.mp3", "Artist", "Album", "Title", 3);

            Library.Import(folder);

            using (var db = new MusicDBDataContext())
            {
                Assert.Equal(2, db.Tracks.Count());
                var track = db.Tracks.Single(t => t.FileName.EndsWith("untagged.mp3"));
                Assert.Equal(Resources.UnknownTitle, track.Name);
                Assert.Equal(Resources.UnknownArtist, track.Artist.Name);
                Assert.Equal(Resources.UnknownAlbum, track.Album.Name);
                // The untagged file was written with track number 0, and the import is expected to
                // store that as no number at all.
                Assert.Null(track.Number);
            }
        }

        [Fact]
        public void RescanRemovesTracksWhoseFilesAreGoneWithTheirUnusedAlbumsAndArtists()
        {
            string folder = Library.NewFolder();
            string gone = Library.WriteMp3(folder, "gone.mp3", "Lonely Artist", "Shared Album", "Gone", 1);
            Library.WriteMp3(folder, "kept.mp3", "Kept Artist", "Shared Album", "Kept", 2);
            string soloGone = Library.WriteMp3(folder, "solo.mp3", "Kept Artist", "Solo Album", "Solo", 1);
            Library.Import(folder);

            // gone.mp3 held the only track of Lonely Artist and solo.mp3 the only track of Solo
            // Album, so the rescan should drop that artist and that album, while Shared Album
            // survives through kept.mp3.
            File.Delete(gone);
            File.Delete(soloGone);
            Library.Import(folder);

            using (var db = new MusicDBDataContext())
            {
                Assert.Equal("Kept", db.Tracks.Single().Name);
                Assert.Equal("Shared Album", db.Albums.Single().Name);
                Assert.Equal("Kept Artist", db.Artists.Single().Name);
                Assert.Equal("Kept Artist", db.AlbumArtists.Single().Artist.Name);
            }
        }

        [Fact]
        public void RescanUnlinksAnArtistFromAnAlbumThatNoLongerHasTheirTracks()
        {
            // Artist A keeps a track on Other Album, so after the rescan the artist row must stay
            // while only its link to Shared Album goes.
            string folder = Library.NewFolder();
            string gone = Library.WriteMp3(folder, "gone.mp3", "Artist A", "Shared Album", "Gone", 1);
            Library.WriteMp3(folder, "kept.mp3", "Artist B", "Shared Album", "Kept", 2);
            Library.WriteMp3(folder, "other.mp3", "Artist A", "Other Album", "Other", 1);
            Library.Import(folder);

            File.Delete(gone);
            Library.Import(folder);

            using (var db = new MusicDBDataContext())
            {
                Assert.Equal(new[] { "Artist A", "Artist B" }, db.Artists.Select(a => a.Name).OrderBy(n => n).ToArray());
                Assert.Equal(new[] { "Artist B" }, db.Albums.Single(a => a.Name == "Shared Album").AlbumArtists.Select(aa => aa.Artist.Name).ToArray());
                Assert.Equal(new[] { "Other Album" }, db.Artists.Single(a => a.Name == "Artist A").AlbumArtists.Select(aa => aa.Album.Name).ToArray());
            }
        }

        [Fact]
        public void ScanOfAMissingFolderCompletesWithTheErrorAndAnotherScanCanStart()
        {
            var importer = new MusicImporter();
            var errors = new List<Exception>();
            // AutoResetEvent clears itself after each successful WaitOne, so the second wait
            // blocks until the second Completed is raised.
            using (var completed = new AutoResetEvent(false))
            {
                importer.Completed += (sender, e) => { errors.Add(e.Error); completed.Set(); };

                // The "removed" subfolder is never created, so the scan is expected to complete
                // with a DirectoryNotFoundException.
                importer.UpdateFromFoldersAsync(new ObservableCollection<string> { Path.Combine(Library.NewFolder(), "removed") });
                Assert.True(completed.WaitOne(TimeSpan.FromMinutes(1)), "The failed scan did not complete.");
                // Starting a second scan only after the failed one has completed checks that the
                // failure leaves the importer able to run again.
                importer.UpdateFromFoldersAsync(new ObservableCollection<string> { Library.NewFolder() });
                Assert.True(completed.WaitOne(TimeSpan.FromMinutes(1)), "The second scan did not complete.");
            }

            Assert.IsType<DirectoryNotFoundException>(errors[0]);
            Assert.Null(errors[1]);
        }

        [Fact]
        public void RescanUpdatesChangedFilesAndSkipsUnchangedOnes()
        {
            string folder = Library.NewFolder();
            string changed = Library.WriteMp3(folder, "changed.mp3", "Artist", "Album", "Old Title", 1);
            string unchanged = Library.WriteMp3(folder, "unchanged.mp3", "Artist", "Album", "Old Name", 2);
            var writeTime = new DateTime(2011, 1, 1, 12, 0, 0);
            // Both files get a fixed write time so the rescan can tell changed from unchanged
            // files by that time alone.
            File.SetLastWriteTime(changed, writeTime);
            File.SetLastWriteTime(unchanged, writeTime);
            Library.Import(folder);

            Library.WriteMp3(folder, "changed.mp3", "Artist", "Album", "New Title", 1);
            File.SetLastWriteTime(changed, writeTime.AddMinutes(1));
            // This file's tag changes but its write time is set back to the old value, so the
            // rescan is expected to skip it and keep "Old Name".
            Library.WriteMp3(folder, "unchanged.mp3", "Artist", "Album", "New Name", 2);
            File.SetLastWriteTime(unchanged, writeTime);
            Library.Import(folder);

            using (var db = new MusicDBDataContext())
            {
                Assert.Equal(new[] { "New Title", "Old Name" }, db.Tracks.OrderBy(t => t.Number).Select(t => t.Name).ToArray());
                // The stored LastWriteTime is in ticks and should follow the changed file's new
                // write time.
                Assert.Equal(writeTime.AddMinutes(1).Ticks, db.Tracks.Single(t => t.Number == 1).LastWriteTime);
            }
        }
    }
}
