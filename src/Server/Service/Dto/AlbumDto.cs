/*
 * Carries one album to the client as a data contract; it is filled once through the constructor,
 * and the private setters keep it unchanged afterwards.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Server.Service.Dto
{
    [DataContract]
    public class AlbumDto
    {
        public AlbumDto(int id, string name, byte[] art, IList<ArtistDto> artists)
        {
            Id = id;
            Name = name;
            Art = art;
            Artists = artists;
        }

        [DataMember]
        public int Id { get; private set; }

        [DataMember]
        public string Name { get; private set; }

        /// <summary>
        /// Null when the album has no cover art.
        /// </summary>
        [DataMember]
        public byte[] Art { get; private set; }

        [DataMember]
        public IList<ArtistDto> Artists { get; private set; }
    }
}
