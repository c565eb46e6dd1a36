using System;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Web;
using System.Text;
using log4net;
using Server.Database;
using Server.Extensions.System;
using Server.Process;
using Server.Properties;
using Server.Service.Dto;

namespace Server.Service
{
    /// <summary>
    /// The web service that serves the music library to the client.
    /// </summary>
    public class Session : IJukeBoxServer, IFileServer
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(Session));

        /// <summary>
        /// Gets the albums whose name, or the name of one of whose artists, contains the search text.
        /// </summary>
        /// <param name="searchText">The search text; all albums when it is empty.</param>
        /// <param name="skipCount">The number of albums to skip.</param>
        /// <param name="resultCount">The largest number of albums to return.</param>
        /// <returns>The albums ordered by name, with the total number of matches.</returns>
        public SearchResultDto GetAlbums(string searchText, int skipCount, int resultCount)
        {
            AddAuditMessage(Resources.Session_GetAlbums.CurrentFormat(searchText));

            using (var db = new MusicDBDataContext())
            {
                IQueryable<Album> albums = db.Albums;
                if (!string.IsNullOrEmpty(searchText))
                {
                    string text = searchText.ToLower();
                    albums = albums.Where(a => a.Name.ToLower().Contains(text) || a.AlbumArtists.Any(aa => aa.Artist.Name.ToLower().Contains(text)));
                }

                albums = albums.OrderBy(a => a.Name);
                var result = albums.Skip(skipCount).Take(resultCount).ToList().Select(a => new AlbumDto(
                    a.Id,
                    a.Name,
                    a.Art == null ? null : a.Art.ToArray(),
                    a.AlbumArtists.Select(aa => new ArtistDto(aa.Artist.Id, aa.Artist.Name)).ToList())).ToList();

                log.DebugFormat("GetAlbums - Search text: '{0}'; Skip: '{1}'; Count: '{2}'", searchText, skipCount, resultCount);
                return new SearchResultDto(skipCount, albums.Count(), result);
            }
        }

        public Stream GetPolicy()
        {
            AddAuditMessage(Resources.Session_GetPolicy);
            return GetProgramFile("crossdomain.xml");
        }

        public Stream GetHtmlPage()
        {
            AddAuditMessage(Resources.Session_GetHtmlPage);
            return GetProgramFile("JukeBox.html");
        }

        public Stream GetClient()
        {
            AddAuditMessage(Resources.Session_GetClient);
            return GetProgramFile("SilverlightClient.xap");
        }

        /// <summary>
        /// Gets the playlist of an album.
        /// </summary>
        /// <param name="albumId">The album id.</param>
        /// <param name="basePath">The base address of the tracks.</param>
        /// <returns>The playlist as UTF-8; null, with 404 Not Found, when the album is unknown.</returns>
        public Stream GetAlbumPlaylist(int albumId, string basePath)
        {
            AddAuditMessage(Resources.Session_GetAlbumPlaylist.CurrentFormat(albumId));

            using (var db = new MusicDBDataContext())
            {
                var album = db.Albums.SingleOrDefault(a => a.Id == albumId);
                if (album == null)
                {
                    WebOperationContext.Current.OutgoingResponse.SetStatusAsNotFound();
                    return null;
                }

                WebOperationContext.Current.OutgoingResponse.ContentType = MusicFileHelper.ContentTypeForFile(".wax");
                return new MemoryStream(Encoding.UTF8.GetBytes(MusicFileHelper.BuildWplForSongs(album.Tracks, basePath, album.Name)));
            }
        }

        /// <summary>
        /// Gets the media file of a track.
        /// </summary>
        /// <param name="trackId">The track id.</param>
        /// <returns>The media file; null, with 404 Not Found, when the track is unknown.</returns>
        public Stream GetTrack(int trackId)
        {
            AddAuditMessage(Resources.Session_GetTrack.CurrentFormat(trackId));

            using (var db = new MusicDBDataContext())
            {
                var track = db.Tracks.SingleOrDefault(t => t.Id == trackId);
                if (track == null)
                {
                    WebOperationContext.Current.OutgoingResponse.SetStatusAsNotFound();
                    return null;
                }

                WebOperationContext.Current.OutgoingResponse.ContentType = MusicFileHelper.ContentTypeForFile(track.FileName);
                return File.OpenRead(track.FileName);
            }
        }

        /// <summary>
        /// Opens a file that lies beside the program.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        /// <returns>The file.</returns>
        private static Stream GetProgramFile(string fileName)
        {
            WebOperationContext.Current.OutgoingResponse.ContentType = MusicFileHelper.ContentTypeForFile(fileName);
            return File.OpenRead(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, fileName));
        }

        /// <summary>
        /// Adds an audit message with the client's address and, when authenticated, the user's name.
        /// </summary>
        /// <param name="message">The message.</param>
        private static void AddAuditMessage(string message)
        {
            object property;
            OperationContext.Current.IncomingMessageProperties.TryGetValue(RemoteEndpointMessageProperty.Name, out property);
            var endpoint = property as RemoteEndpointMessageProperty;
            var security = ServiceSecurityContext.Current;

            AuditLog.AddAuditMessage(
                endpoint == null ? null : endpoint.Address,
                (security != null) && security.PrimaryIdentity.IsAuthenticated ? security.PrimaryIdentity.Name : null,
                message);
        }
    }
}
