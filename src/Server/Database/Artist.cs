/*
 * Maps artists for LINQ to SQL and finds or queues them by name. Each artist owns two child
 * collections, its tracks and its album links. Their attach and detach handlers point the child's
 * Artist reference at this artist or clear it, so adding to or removing from a collection also
 * sets the child's side. GetOrCreate only queues a new row, which reaches the database when the
 * data context submits.
 */
using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.ComponentModel;
using System.Linq;

namespace Server.Database
{
    [global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.Artist")]
    public class Artist : INotifyPropertyChanging, INotifyPropertyChanged
    {
        public static Artist GetOrCreate(MusicDBDataContext db, string artistName)
        {
            log.DebugFormat("GetOrCreate - Artist name: '{0}'", artistName);

            // Names are matched case-insensitively by lowering both sides, so "ABBA" finds "Abba",
            // and SingleOrDefault throws if two stored names differ only in case. The query reads
            // only the database, so an artist queued by an earlier call and not yet submitted
            // isn't found, and another one gets queued.
            Artist artist = db.Artists.SingleOrDefault(a => a.Name.ToLower() == artistName.ToLower());

            if (artist != null)
            {
                log.Debug("GetOrCreate - Returning existing artist");
                return artist;
            }
            else
            {
                log.Debug("GetOrCreate - Creating new artist");
                artist = new Artist {Name = artistName};
                db.Artists.InsertOnSubmit(artist);
                return artist;
            }
        }

        public Artist()
        {
            // The handlers passed here run whenever an entity is added to or removed from the set.
            _Tracks = new EntitySet<Track>(attach_Tracks, detach_Tracks);
            _AlbumArtists = new EntitySet<AlbumArtist>(attach_AlbumArtists, detach_AlbumArtists);
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Id", AutoSync=AutoSync.OnInsert, DbType="Int NOT NULL IDENTITY", IsPrimaryKey=true, IsDbGenerated=true)]
        public int Id
        {
            get
            {
                return this._Id;
            }
            set
            {
                if ((this._Id != value))
                {
                    this.SendPropertyChanging();
                    this._Id = value;
                    this.SendPropertyChanged("Id");
                }
            }
        }

        /// <summary>
        /// Names are limited to 100 characters and can't be null in the database.
        /// </summary>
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

        [global::System.Data.Linq.Mapping.AssociationAttribute(Name="Artist_Track", Storage="_Tracks", ThisKey="Id", OtherKey="ArtistId")]
        public EntitySet<Track> Tracks
        {
            get
            {
                return this._Tracks;
            }
            set
            {
                // Assign replaces the set's contents rather than the set object, so the handlers
                // given in the constructor stay in place.
                this._Tracks.Assign(value);
            }
        }

        [global::System.Data.Linq.Mapping.AssociationAttribute(Name="Artist_AlbumArtist", Storage="_AlbumArtists", ThisKey="Id", OtherKey="ArtistId")]
        public EntitySet<AlbumArtist> AlbumArtists
        {
            get
            {
                return this._AlbumArtists;
            }
            set
            {
                this._AlbumArtists.Assign(value);
            }
        }

        public event PropertyChangingEventHandler PropertyChanging;

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void SendPropertyChanging() 
        {
            if ((this.PropertyChanging != null)) 
            {
                this.PropertyChanging(this, emptyChangingEventArgs);
            }
        }

        protected virtual void SendPropertyChanged(String propertyName) 
        {
            if ((this.PropertyChanged != null)) 
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        private void attach_Tracks(Track entity)
        {
            // The artist raises its own PropertyChanging before the track is relinked through the
            // track's Artist reference.
            this.SendPropertyChanging();
            entity.Artist = this;
        }

        private void detach_Tracks(Track entity)
        {
            this.SendPropertyChanging();
            entity.Artist = null;
        }

        private void attach_AlbumArtists(AlbumArtist entity)
        {
            this.SendPropertyChanging();
            // Running the link's Artist setter sets its ArtistId to this artist's Id; when the add
            // came from that setter, the reference already equals this artist and the call changes
            // nothing.
            entity.Artist = this;
        }

        private void detach_AlbumArtists(AlbumArtist entity)
        {
            this.SendPropertyChanging();
            // Setting null clears the link's reference and resets its ArtistId to 0.
            entity.Artist = null;
        }

        private int _Id;

        private string _Name;

        private EntitySet<Track> _Tracks;

        private EntitySet<AlbumArtist> _AlbumArtists;

        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(Artist));

        private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
    }
}
