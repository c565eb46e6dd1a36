namespace Server.Service.Dto
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// Only [DataMember] properties are serialized. Private setters keep them read-only outside the
    /// class while still letting the serializer fill them.
    /// </summary>
    [DataContract]
    public class TrackDto
    {
        public TrackDto(
         int id,
         string title,
         int? number,
         int albumId,
         int artistId,
         string albumName,
         string artistName,
         long duration)
        {
            Id = id;
            Title = title;
            // A null Number means the track has no number.
            Number = number;
            AlbumId = albumId;
            ArtistId = artistId;
            AlbumName = albumName;
            ArtistName = artistName;
            // Duration arrives as ticks of 100 ns. For example, 1,800,000,000 ticks become 3
            // minutes.
            Duration = TimeSpan.FromTicks(duration);
        }

        /// <summary>
        /// Gets the Id. Unique Id of the track
        /// </summary>
        /// <value>A unique id</value>
        [DataMember]
        public int Id { get; private set; }

        /// <summary>
        /// Gets the Title of the track
        /// </summary>
        /// <value>The Title</value>
        [DataMember]
        public string Title { get; private set; }

        /// <summary>
        /// Gets the Number of the track
        /// </summary>
        /// <value>The Number</value>
        [DataMember]
        public int? Number { get; private set; }

        /// <summary>
        /// Gets the Album Id
        /// </summary>
        /// <value>The Album Id</value>
        [DataMember]
        public int AlbumId { get; private set; }

        /// <summary>
        /// Gets the Artist Id
        /// </summary>
        /// <value>The Artist Id</value>
        [DataMember]
        public int ArtistId { get; private set; }

        /// <summary>
        /// Gets the Album Name
        /// </summary>
        /// <value>The Album Name</value>
        [DataMember]
        public string AlbumName { get; private set; }

        /// <summary>
        /// Gets the Artist Name
        /// </summary>
        /// <value>The Artist Name</value>
        [DataMember]
        public string ArtistName { get; private set; }

        /// <summary>
        /// Gets the Track duration
        /// </summary>
        /// <value>The Track duration</value>
        [DataMember]
        public TimeSpan Duration { get; private set; }
    }
}
