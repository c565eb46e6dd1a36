/*
 * Serializable artist record whose id and name are set only through the constructor; DataMember
 * lets the data-contract serializer use the private setters.
 */
using System.Runtime.Serialization;

namespace Server.Service.Dto
{
    [DataContract]
    public class ArtistDto
    {
        public ArtistDto(int id, string name)
        {
            Id = id;
            Name = name;
        }

        [DataMember]
        public int Id { get; private set; }

        [DataMember]
        public string Name { get; private set; }
    }
}
