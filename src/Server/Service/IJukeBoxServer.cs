/*
 * Single-operation service contract: album search by text, skip count and result count.
 */
using System.ServiceModel;
using Server.Service.Dto;

namespace Server.Service
{
    [ServiceContract]
    public interface IJukeBoxServer
    {
        [OperationContract]
        SearchResultDto GetAlbums(string searchText, int skipCount, int resultCount);
    }
}
