/*
 * Maps a track row for LINQ to SQL and keeps its Album and Artist references in step with their
 * foreign keys and with the reverse Tracks collections. Each setter raises changing and changed
 * notifications only when the value actually differs, which is how the data context learns of
 * edits. CreateOrUpdate reads TagLib tags, resolves the artist and then the album for that artist,
 * passes the pair to AlbumArtist.Create, queues new tracks for insert and submits at once. Clean
 * deletes tracks whose file is not in a given set, together with any artist, album or album-artist
 * row that the track was the last to use, submitting after each track.
 */
using System.Linq;
using System.ComponentModel;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Collections.Generic;

using log4net;
using TagLib;
using Server.Extensions.System;
using Server.Properties;

namespace Server.Database
{
    [Table(Name = "dbo.Track")]
    public class Track : INotifyPropertyChanging, INotifyPropertyChanged
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(Track));
        /// <summary>
        /// One shared instance with an empty property name is passed for every PropertyChanging
        /// event, so no allocation happens per change, but listeners cannot tell which property is
        /// about to change.
        /// </summary>
        private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(string.Empty);

        #region SQLite Properties
        private int _Id;

        /// <summary>
        /// The database generates the key and AutoSync.OnInsert reads it back after insert, so a
        /// newly created track has Id 0 until SubmitChanges has run.
        /// </summary>
        [Column(Storage = "_Id", AutoSync = AutoSync.OnInsert, DbType = "Int NOT NULL IDENTITY", IsPrimaryKey = true, IsDbGenerated = true)]
        public int Id
        {
            get
            {
                return this._Id;
            }
            set
            {
                // Skipping equal values keeps the context from recording a change that would write
                // nothing.
                if ((this._Id != value))
                {
                    this.SendPropertyChanging();
                    this._Id = value;
                    this.SendPropertyChanged("Id");
                }
            }
        }

        private string _Name;

        [Column(Storage = "_Name", DbType = "NVarChar(100) NOT NULL", CanBeNull = false)]
        public string Name
        {
            get
            {
                return this._Name;
            }
            set
            {
                if ((this._Name != value))
                {
                    this.SendPropertyChanging();
                    this._Name = value;
                    this.SendPropertyChanged("Name");
                }
            }
        }

        /// <summary>
        /// Null when the tag has no track number; CreateOrUpdate maps a tag value of 0 to null.
        /// </summary>
        private int? _Number;

        [Column(Storage = "_Number", DbType = "Int")]
        public int? Number
        {
            get
            {
                return this._Number;
            }
            set
            {
                if ((this._Number != value))
                {
                    this.SendPropertyChanging();
                    this._Number = value;
                    this.SendPropertyChanged("Number");
                }
            }
        }

        /// <summary>
        /// Holds TimeSpan ticks (100 ns units) from the tag, so a three-minute track stores
        /// 1,800,000,000.
        /// </summary>
        private long _Duration;

        [Column(Storage = "_Duration", DbType = "BigInt NOT NULL")]
        public long Duration
        {
            get
            {
                return this._Duration;
            }
            set
            {
                if ((this._Duration != value))
                {
                    this.SendPropertyChanging();
                    this._Duration = value;
                    this.SendPropertyChanged("Duration");
                }
            }
        }

        private int _AlbumId;

        [Column(Storage = "_AlbumId", DbType = "Int NOT NULL")]
        public int AlbumId
        {
            get
            {
                return this._AlbumId;
            }
            set
            {
                if ((this._AlbumId != value))
                {
                    // Once the Album reference is loaded or assigned, changing the key alone would
                    // leave key and entity disagreeing, so this throws; set Album instead.
                    if (this._Album.HasLoadedOrAssignedValue)
                    {
                        throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
                    }
                    this.SendPropertyChanging();
                    this._AlbumId = value;
                    this.SendPropertyChanged("AlbumId");
                }
            }
        }

        private int _ArtistId;

        [Column(Storage = "_ArtistId", DbType = "Int NOT NULL")]
        public int ArtistId
        {
            get
            {
                return this._ArtistId;
            }
            set
            {
                if ((this._ArtistId != value))
                {
                    if (this._Artist.HasLoadedOrAssignedValue)
                    {
                        throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
                    }
                    this.SendPropertyChanging();
                    this._ArtistId = value;
                    this.SendPropertyChanged("ArtistId");
                }
            }
        }

        private string _FileName;

        [Column(Storage = "_FileName", DbType = "NVarChar(260) NOT NULL", CanBeNull = false)]
        public string FileName
        {
            get
            {
                return this._FileName;
            }
            set
            {
                if ((this._FileName != value))
                {
                    this.SendPropertyChanging();
                    this._FileName = value;
                    this.SendPropertyChanged("FileName");
                }
            }
        }

        private long _LastWriteTime;

        [Column(Storage = "_LastWriteTime", DbType = "BigInt NOT NULL")]
        public long LastWriteTime
        {
            get
            {
                return this._LastWriteTime;
            }
            set
            {
                if ((this._LastWriteTime != value))
                {
                    this.SendPropertyChanging();
                    this._LastWriteTime = value;
                    this.SendPropertyChanged("LastWriteTime");
                }
            }
        }

        private EntityRef<Album> _Album;

        [Association(Name = "Album_Track", Storage = "_Album", ThisKey = "AlbumId", OtherKey = "Id", IsForeignKey = true)]
        public Album Album
        {
            get
            {
                return this._Album.Entity;
            }
            set
            {
                var previousValue = this._Album.Entity;

                // Also proceeds when the reference was never loaded or assigned, even if both
                // sides are null, so the first assignment always stores the entity and updates the
                // key.
                if (((previousValue != value)
                        || (this._Album.HasLoadedOrAssignedValue == false)))
                {
                    this.SendPropertyChanging();

                    // The reference is cleared before removing the track from the old album's
                    // Tracks, so any callback during removal that sets Album to null finds nothing
                    // left to change and does not recurse.
                    if ((previousValue != null))
                    {
                        this._Album.Entity = null;
                        previousValue.Tracks.Remove(this);
                    }

                    this._Album.Entity = value;

                    if ((value != null))
                    {
                        // Adding to the new album's Tracks keeps the reverse side of the
                        // association consistent in memory without a database round trip.
                        value.Tracks.Add(this);
                        // Copies the album's Id as it stands now; an album that is not yet
                        // inserted still has Id 0 here.
                        this._AlbumId = value.Id;
                    }
                    else
                    {
                        // Assigning null resets the key to 0, which the NOT NULL column cannot
                        // point to any generated row with.
                        this._AlbumId = default(int);
                    }

                    this.SendPropertyChanged("Album");
                }
            }
        }

        private EntityRef<Artist> _Artist;
        
        [Association(Name="Artist_Track", Storage="_Artist", ThisKey="ArtistId", OtherKey="Id", IsForeignKey=true)]
        public Artist Artist
        {
            get
            {
                return this._Artist.Entity;
            }
            set
            {
                var previousValue = this._Artist.Entity;

                // Same unlink, relink and key-sync steps as Album, applied to the artist
                // association.
                if (((previousValue != value)
                        || (this._Artist.HasLoadedOrAssignedValue == false)))
                {
                    this.SendPropertyChanging();

                    if ((previousValue != null))
                    {
                        this._Artist.Entity = null;
                        previousValue.Tracks.Remove(this);
                    }
                    
                    this._Artist.Entity = value;
                    
                    if ((value != null))
                    {
                        value.Tracks.Add(this);
                        this._ArtistId = value.Id;
                    }
                    else
                    {
                        this._ArtistId = default(int);
                    }

                    this.SendPropertyChanged("Artist");
                }
            }
        }
        #endregion

        /// <summary>
        /// Default EntityRef values start empty and not loaded, which is what lets the first Album
        /// or Artist assignment pass the setter's check.
        /// </summary>
        public Track()
        {
            this._Album = default(EntityRef<Album>);
            this._Artist = default(EntityRef<Artist>);
        }

        /// <summary>
        /// Creates a new track or updates an existing one from the tags of a media file.
        /// </summary>
        /// <param name="db">The database context.</param>
        /// <param name="track">The existing track, or <c>null</c> to create a new one.</param>
        /// <param name="mediaFileName">Name of the media file.</param>
        /// <param name="fileTag">The tag information of the media file.</param>
        /// <param name="lastWriteTime">The last write time of the media file.</param>
        public static void CreateOrUpdate(MusicDBDataContext db, Track track, string mediaFileName, TagLib.File fileTag, long lastWriteTime)
        {
            bool isNew = false;
            if (track == null)
            {
                track = new Track();
                isNew = true;
            }

            log.DebugFormat("CreateOrUpdate - New track: {0}", isNew);
            // Null or empty tag text falls back to the resource text; whitespace-only text is kept
            // as is.
            string title = GetTagText(fileTag.Tag.Title, Resources.UnknownTitle);
            string artistName = GetTagText(fileTag.Tag.FirstPerformer, Resources.UnknownArtist);
            string albumName = GetTagText(fileTag.Tag.Album, Resources.UnknownAlbum);
            // TagLib reports the track number as uint, with 0 meaning the tag has none.
            uint number = fileTag.Tag.Track;
            long duration = fileTag.Properties.Duration.Ticks;
            log.Debug("CreateOrUpdate - Artist: '{0}'; Album: '{1}'; Title: '{2}'; Number: '{3}'; Duration: '{4}'".InvariantFormat(
                artistName, albumName, title, number, duration));

            track.Name = title;
            track.Artist = Artist.GetOrCreate(db, artistName);
            // Must follow the Artist assignment, because the album lookup is given the artist
            // resolved on the line before.
            track.Album = Album.GetOrCreate(db, track.Artist, albumName);
            // A tag value of 7 is stored as 7; a value of 0 is stored as null.
            track.Number = number > 0 ? (int)number : (int?)null;
            track.Duration = duration;
            track.FileName = mediaFileName;
            track.LastWriteTime = lastWriteTime;
            // Called only after both Album and Artist are set, so it receives the resolved
            // entities.
            AlbumArtist.Create(db, track.Album, track.Artist);

            // An existing track is already attached to the context, so only a new one needs
            // InsertOnSubmit; edits to the old one are picked up by SubmitChanges.
            if (isNew)
            {
                log.Debug("CreateOrUpdate - InsertOnSubmit");
                db.Tracks.InsertOnSubmit(track);
            }

            db.SubmitChanges();
        }

        /// <summary>
        /// Removes all tracks whose media files no longer exist.
        /// </summary>
        /// <param name="db">The database context.</param>
        /// <param name="existingMediaFiles">The existing media files.</param>
        public static void Clean(MusicDBDataContext db, HashSet<string> existingMediaFiles)
        {
            foreach (var track in db.Tracks)
            {
                // FileName must match an entry exactly under the set's own comparer, so a path
                // that differs only in form counts as missing.
                if (!existingMediaFiles.Contains(track.FileName))
                {
                    Clean(db, track);
                }
            }
        }

        /// <summary>
        /// Removes a track together with its artist and album when they are no longer used.
        /// </summary>
        /// <param name="db">The database context.</param>
        /// <param name="track">The track to remove.</param>
        public static void Clean(MusicDBDataContext db, Track track)
        {
            log.DebugFormat("Clean - Deleting track '{0}'", track.Name);
            db.Tracks.DeleteOnSubmit(track);

            bool albumDeleted = false;
            bool artistDeleted = false;

            // The track being deleted is still counted here, so a count of 1 means it is the
            // artist's last track.
            if (track.Artist.Tracks.Count == 1)
            {
                log.DebugFormat("Clean - Deleting artist '{0}'", track.Artist.Name);
                artistDeleted = true;
                db.Artists.DeleteOnSubmit(track.Artist);
            }

            // Same rule as for the artist: a count of 1 means this album has no other track.
            if (track.Album.Tracks.Count == 1)
            {
                log.DebugFormat("Clean - Deleting album '{0}'", track.Album.Name);
                albumDeleted = true;
                db.Albums.DeleteOnSubmit(track.Album);
            }

            // The album-artist link goes when either side is deleted, or when no other track on
            // this album has the same artist. Example: an album with tracks by A and B, where B's
            // only track on it is removed but B has other albums; neither side is deleted, yet no
            // other track matches B, so the link is removed.
            if (albumDeleted || artistDeleted || !track.Album.Tracks.Any(t => t != track && t.ArtistId == track.ArtistId))
            {
                // SingleOrDefault returns null when no link row matches and throws if more than
                // one does.
                var albumArtist = db.AlbumArtists.SingleOrDefault(a => a.Album == track.Album && a.Artist == track.Artist);
                if (albumArtist != null)
                {
                    log.DebugFormat("Clean - Deleting artist-album '{0} - {1}'", track.Artist.Name, track.Album.Name);
                    db.AlbumArtists.DeleteOnSubmit(albumArtist);
                }
                else
                {
                    log.ErrorFormat("Clean - AlbumArtist with artist/album id '{0}/{1}' doesn't exist in database", track.ArtistId, track.AlbumId);
                }
            }

            db.SubmitChanges();
        }

        /// <summary>
        /// Gets the tag text, or a default text when the tag is empty.
        /// </summary>
        /// <param name="text">The tag text.</param>
        /// <param name="defaultText">The default text.</param>
        /// <returns>The tag text or the default text.</returns>
        private static string GetTagText(string text, string defaultText)
        {
            // Returns the tag text unless it is null or empty, otherwise the supplied default.
            if (!string.IsNullOrEmpty(text))
            {
                return text;
            }

            return defaultText;
        }

        public event PropertyChangingEventHandler PropertyChanging;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raised before every change, always with the shared empty-name arguments.
        /// </summary>
        protected virtual void SendPropertyChanging()
        {
            if (this.PropertyChanging != null)
            {
                this.PropertyChanging(this, emptyChangingEventArgs);
            }
        }

        /// <summary>
        /// Creates new arguments on each call so listeners receive the name of the property that
        /// changed.
        /// </summary>
        protected virtual void SendPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
