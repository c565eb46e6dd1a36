/*
 * Maps the link table that pairs albums with their artists for LINQ to SQL. Create queues a link
 * only when the album lacks one to that artist, and the row is written when the data context
 * submits. The Album and Artist setters keep the foreign key ids and both sides' AlbumArtists
 * collections in step. Each change is announced by PropertyChanging before and PropertyChanged
 * after.
 */
using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.ComponentModel;
using System.Linq;

namespace Server.Database
{
    [global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.AlbumArtist")]
    public class AlbumArtist : INotifyPropertyChanging, INotifyPropertyChanged
    {
        /// <summary>
        /// Artists are compared by reference in the album's loaded AlbumArtists, which works
        /// because the data context hands out one object per row. The new link's Album setter adds
        /// it to that collection at once, so calling twice for the same pair before submitting
        /// queues only one row.
        /// </summary>
        public static void Create(MusicDBDataContext db, Album album, Artist artist)
        {
            log.DebugFormat("Create - Artist name: '{0}'; Album name: '{1}'", artist.Name, album.Name);

            if (album.AlbumArtists.Any(aa => aa.Artist == artist))
            {
                log.Debug("Create - Album already has artist");
                return;
            }

            log.Debug("Create - Creating new album artist");
            db.AlbumArtists.InsertOnSubmit(new AlbumArtist {Album = album, Artist = artist});
        }

        public AlbumArtist()
        {
            this._Album = default(EntityRef<Album>);
            this._Artist = default(EntityRef<Artist>);
        }

        /// <summary>
        /// The database generates the id on insert, and LINQ to SQL copies it back here.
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
                if ((this._Id != value))
                {
                    this.SendPropertyChanging();
                    this._Id = value;
                    this.SendPropertyChanged("Id");
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_AlbumId", DbType="Int NOT NULL")]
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
                    // Once Album is loaded or assigned, changing the raw id would contradict it,
                    // hence the ForeignKeyReferenceAlreadyHasValueException; change Album instead.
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

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ArtistId", DbType="Int NOT NULL")]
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

        [global::System.Data.Linq.Mapping.AssociationAttribute(Name="Album_AlbumArtist", Storage="_Album", ThisKey="AlbumId", OtherKey="Id", IsForeignKey=true)]
        public Album Album
        {
            get
            {
                return this._Album.Entity;
            }
            set
            {
                Album previousValue = this._Album.Entity;
                // The second test lets the first assignment through even when it equals the
                // current value, such as null on a new link, so the reference ends up marked as
                // assigned.
                if (((previousValue != value)
                            || (this._Album.HasLoadedOrAssignedValue == false)))
                {
                    this.SendPropertyChanging();
                    if ((previousValue != null))
                    {
                        // The reference is cleared before the link leaves the old album's
                        // collection and set before it joins the new one, so a handler there that
                        // assigns Album back finds nothing left to change.
                        this._Album.Entity = null;
                        previousValue.AlbumArtists.Remove(this);
                    }
                    this._Album.Entity = value;
                    if ((value != null))
                    {
                        value.AlbumArtists.Add(this);
                        // The field is written directly because the AlbumId setter would now
                        // throw; with null the id goes back to 0.
                        this._AlbumId = value.Id;
                    }
                    else
                    {
                        this._AlbumId = default(int);
                    }
                    this.SendPropertyChanged("Album");
                }
            }
        }

        [global::System.Data.Linq.Mapping.AssociationAttribute(Name="Artist_AlbumArtist", Storage="_Artist", ThisKey="ArtistId", OtherKey="Id", IsForeignKey=true)]
        public Artist Artist
        {
            get
            {
                return this._Artist.Entity;
            }
            set
            {
                Artist previousValue = this._Artist.Entity;
                if (((previousValue != value)
                            || (this._Artist.HasLoadedOrAssignedValue == false)))
                {
                    this.SendPropertyChanging();
                    if ((previousValue != null))
                    {
                        // Removing calls Artist.detach_AlbumArtists, which sets Artist to null
                        // again; the reference is already null and assigned, so that nested call
                        // does nothing.
                        this._Artist.Entity = null;
                        previousValue.AlbumArtists.Remove(this);
                    }
                    this._Artist.Entity = value;
                    if ((value != null))
                    {
                        // Adding calls Artist.attach_AlbumArtists, which assigns this artist
                        // again; the reference was set just before, so the nested call finds it
                        // equal and assigned and returns.
                        value.AlbumArtists.Add(this);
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

        public event PropertyChangingEventHandler PropertyChanging;

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void SendPropertyChanging() 
        {
            if ((this.PropertyChanging != null)) 
            {
                // One shared argument with an empty property name serves every PropertyChanging
                // event.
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

        private int _Id;

        private int _AlbumId;

        private int _ArtistId;

        private EntityRef<Album> _Album;

        private EntityRef<Artist> _Artist;

        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(AlbumArtist));

        private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
    }
}
