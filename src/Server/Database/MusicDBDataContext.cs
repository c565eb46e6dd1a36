/*
 * Defines the LINQ to SQL context for the database named MusicDB, exposing the track, album,
 * artist and album-artist tables as queryable properties. The constructors differ only in where
 * the connection comes from: the application settings, a connection string, or an open connection.
 */
using System.Data;
using System.Data.Linq;
using System.Data.Linq.Mapping;

namespace Server.Database
{
	[global::System.Data.Linq.Mapping.DatabaseAttribute(Name="MusicDB")]
	public class MusicDBDataContext : System.Data.Linq.DataContext
	{
		/// <summary>
		/// Shared by every instance built through the first three constructors, so the mapping is
		/// read from attributes on the entity classes; the last two constructors take their own
		/// mapping source, whose parameter hides this field.
		/// </summary>
		private static System.Data.Linq.Mapping.MappingSource mappingSource = new AttributeMappingSource();

        /// <summary>
        /// Uses the connection string stored in the application settings.
        /// </summary>
        public MusicDBDataContext() : 
				base(Properties.Settings.Default.MusicDBConnectionString, mappingSource)
		{
		}
		
		public MusicDBDataContext(string connection) : 
				base(connection, mappingSource)
		{
		}
		
		public MusicDBDataContext(System.Data.IDbConnection connection) : 
				base(connection, mappingSource)
		{
		}
		
		public MusicDBDataContext(string connection, System.Data.Linq.Mapping.MappingSource mappingSource) : 
				base(connection, mappingSource)
		{
		}
		
		public MusicDBDataContext(System.Data.IDbConnection connection, System.Data.Linq.Mapping.MappingSource mappingSource) : 
				base(connection, mappingSource)
		{
		}

        public Table<Track> Tracks
        {
            // Each call asks the context for the table of that entity type, so queries run through
            // this context and its connection.
            get { return GetTable<Track>(); }
        }

        public Table<Album> Albums
        {
            get { return GetTable<Album>(); }
        }

        public Table<Artist> Artists
        {
            get { return GetTable<Artist>(); }
        }

        public Table<AlbumArtist> AlbumArtists
        {
            get { return GetTable<AlbumArtist>(); }
        }
	}
}
