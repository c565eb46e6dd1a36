/*
 * Serializable album search result holding a skip count, a total count and a list of albums. All
 * three are stored exactly as passed to the constructor, with no validation, and the list
 * reference is kept rather than copied.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Server.Service.Dto
{
    [DataContract]
    public class SearchResultDto
    {
        public SearchResultDto(int skipCount, int totalCount, IList<AlbumDto> albums)
        {
            SkipCount = skipCount;
            TotalCount = totalCount;
            Albums = albums;
        }

        [DataMember]
        public int SkipCount { get; private set; }

        [DataMember]
        public int TotalCount { get; private set; }

        [DataMember]
        public IList<AlbumDto> Albums { get; private set; }
    }
}
