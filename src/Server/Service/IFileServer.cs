/*
 * Declares a WCF web contract that maps fixed HTTP GET paths to operations, each returning a
 * Stream body.
 */
using System.IO;
using System.ServiceModel;
using System.ServiceModel.Web;

namespace Server.Service
{
    [ServiceContract]
    public interface IFileServer
    {
        [OperationContract]
        [WebGet(UriTemplate = "/crossdomain.xml")]
        Stream GetPolicy();

        [OperationContract]
        [WebGet(UriTemplate = "/JukeBox.html")]
        Stream GetHtmlPage();

        [OperationContract]
        [WebGet(UriTemplate = "/SilverlightClient.xap")]
        Stream GetClient();

        /// <summary>
        /// Query values bind to parameters by name, so a non-numeric id fails conversion to int
        /// before the operation runs.
        /// </summary>
        [OperationContract]
        [WebGet(UriTemplate = "/albumplaylist.wax?id={albumId}&base={basePath}")]
        Stream GetAlbumPlaylist(int albumId, string basePath);

        [OperationContract]
        [WebGet(UriTemplate = "/song?id={trackId}")]
        Stream GetTrack(int trackId);
    }
}
