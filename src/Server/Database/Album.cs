/*
 * Maps the Album table as a LINQ to SQL entity with change notification, plus a lookup that
 * returns an existing album or queues a new one. Each column setter raises PropertyChanging before
 * and PropertyChanged after a real change, which is how the DataContext's change tracking learns
 * of edits. The track and album-artist collections are EntitySets whose attach and detach
 * callbacks set or clear the child's Album reference, keeping both ends of each association
 * consistent.
 */
using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.ComponentModel;
using System.Linq;
using Server.Properties;

namespace Server.Database
{
    [global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.Album")]
    public class Album : INotifyPropertyChanging, INotifyPropertyChanged
    {
        /// <summary>
        /// Matching is case-insensitive because both sides are lower-cased. A named album matches
        /// by name alone, so same-named albums of different artists resolve to one row. Only the
        /// unknown-album placeholder is further limited to albums linked to the given artist.
        /// SingleOrDefault throws if more than one row matches. A new album is only queued with
        /// InsertOnSubmit, so the caller has to SubmitChanges. Until then, a repeat lookup queries
        /// the database and does not find it. The new album is not linked to the artist here.
        /// </summary>
        public static Album GetOrCreate(MusicDBDataContext db, Artist artist, string albumName)
        {
            log.DebugFormat("GetOrCreate - Artist name: '{0}'; Album name: '{1}'", artist.Name, albumName);

            Album album;
            if (albumName != Resources.UnknownAlbum)
            {
                album = db.Albums.SingleOrDefault(a => a.Name.ToLower() == albumName.ToLower());
            }
            else
            {
                album = db.Albums.SingleOrDefault(a => a.Name.ToLower() == albumName.ToLower() && a.AlbumArtists.Any(aa => aa.Artist == artist));
            }

            if (album != null)
            {
                log.Debug("GetOrCreate - Returning existing album");
                return album;
            }
            else
            {
                log.Debug("GetOrCreate - Creating new album");
                album = new Album {Name = albumName};
                db.Albums.InsertOnSubmit(album);
                return album;
            }
        }

        public Album()
        {
            // Hooks the attach and detach callbacks below into the two collections.
            _Tracks = new EntitySet<Track>(attach_Tracks, detach_Tracks);
            _AlbumArtists = new EntitySet<AlbumArtist>(attach_AlbumArtists, detach_AlbumArtists);
        }

        /// <summary>
        /// The database generates this identity. AutoSync.OnInsert copies it back into the object
        /// after SubmitChanges inserts the row, so it is 0 before then.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Id", AutoSync=AutoSync.OnInsert, DbType="Int NOT NULL IDENTITY", IsPrimaryKey=true, IsDbGenerated=true)]
        public int Id
        {
            get
            {
                return this._Id;
            }
            set
            {
                // Notification is skipped when the value is unchanged, so reassigning the same
                // value does not mark the entity as modified.
                if ((this._Id != value))
                {
                    this.SendPropertyChanging();
                    this._Id = value;
                    this.SendPropertyChanged("Id");
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Name", DbType="NVarChar(100) NOT NULL", CanBeNull=false)]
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
        /// UpdateCheck.Never leaves the image bytes out of the optimistic concurrency comparison
        /// when the row is updated.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Art", DbType="Image", UpdateCheck=UpdateCheck.Never)]
        public System.Data.Linq.Binary Art
        {
            get
            {
                return this._Art;
            }
            set
            {
                if ((this._Art != value))
                {
                    this.SendPropertyChanging();
                    this._Art = value;
                    this.SendPropertyChanged("Art");
                }
            }
        }

        /// <summary>
        /// Non-nullable bit, so a newly created album starts with false.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ArtRequested", DbType="Bit NOT NULL")]
        public bool ArtRequested
        {
            get
            {
                return this._ArtRequested;
            }
            set
            {
                if ((this._ArtRequested != value))
                {
                    this.SendPropertyChanging();
                    this._ArtRequested = value;
                    this.SendPropertyChanged("ArtRequested");
                }
            }
        }

        /// <summary>
        /// Tracks whose AlbumId equals this Id. The setter replaces the contents through Assign
        /// rather than swapping the EntitySet instance, so the attach and detach callbacks still
        /// run.
        /// </summary>
        [global::System.Data.Linq.Mapping.AssociationAttribute(Name="Album_Track", Storage="_Tracks", ThisKey="Id", OtherKey="AlbumId")]
        public EntitySet<Track> Tracks
        {
            get
            {
                return this._Tracks;
            }
            set
            {
                this._Tracks.Assign(value);
            }
        }

        [global::System.Data.Linq.Mapping.AssociationAttribute(Name="Album_AlbumArtist", Storage="_AlbumArtists", ThisKey="Id", OtherKey="AlbumId")]
        public EntitySet<AlbumArtist> AlbumArtists
        {
            get
            {
                return this._AlbumArtists;
            }
            set
            {
                // Same Assign pattern as Tracks, for rows linking this album to artists.
                this._AlbumArtists.Assign(value);
            }
        }

        public event PropertyChangingEventHandler PropertyChanging;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// One shared args object with no property name means some property is about to change.
        /// LINQ to SQL uses this signal to snapshot original values before the first edit.
        /// </summary>
        protected virtual void SendPropertyChanging() 
        {
            if ((this.PropertyChanging != null)) 
            {
                this.PropertyChanging(this, emptyChangingEventArgs);
            }
        }

        /// <summary>
        /// A new args object is needed on each call because it carries the changed property's name.
        /// </summary>
        protected virtual void SendPropertyChanged(String propertyName) 
        {
            if ((this.PropertyChanged != null)) 
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        private void attach_Tracks(Track entity)
        {
            // The album raises its own changing notification before the track is pointed at it, so
            // the album is notified of the association change too.
            this.SendPropertyChanging();
            entity.Album = this;
        }

        private void detach_Tracks(Track entity)
        {
            this.SendPropertyChanging();
            entity.Album = null;
        }

        private void attach_AlbumArtists(AlbumArtist entity)
        {
            this.SendPropertyChanging();
            entity.Album = this;
        }

        private void detach_AlbumArtists(AlbumArtist entity)
        {
            this.SendPropertyChanging();
            entity.Album = null;
        }

        private int _Id;

        private string _Name;

        private System.Data.Linq.Binary _Art;

        private bool _ArtRequested;

        private EntitySet<Track> _Tracks;

        private EntitySet<AlbumArtist> _AlbumArtists;

        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(Album));

        /// <summary>
        /// Shared by every instance because it carries no per-call data.
        /// </summary>
        private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
    }
}
