/*
 * Calls the Amazon E-Commerce Service to find and fetch album art. A search sends a Music item
 * search built from artist and album names and keeps the first result's medium image URL. On a
 * service error it maps the error code to a query status. A separate call downloads the image
 * bytes into a LINQ Binary, the type of Album's Art column. The client is created lazily from the
 * configured locale and access key, then reused.
 */
using System;
using System.Collections.Generic;
using Amazon.ECS;
using Amazon.ECS.Model;
using Amazon.ECS.Query;
using System.Net;
using System.Data.Linq;
using Server.Extensions.System;

using Settings = Server.Properties.Settings;
using Resources = Server.Properties.Resources;

namespace Server.Process.Amazon
{
    internal static class Communicate
    {
        internal static AmazonQueryResult SearchForAlbumArt(string[] artistNames, string albumName)
        {
            AmazonQueryResult result = new AmazonQueryResult();
            // Artists are comma-joined for the audit text but space-joined for the request, so
            // {"A","B"} is sent as "A B".
            AuditLog.AddAuditMessage(null, null, Resources.AmazonWebService_SearchingAlbumArt.CurrentFormat(string.Join(", ", artistNames), albumName));

            ItemSearchRequest request = new ItemSearchRequest
            {
                Artist = string.Join(" ", artistNames),
                Title = albumName,
                SearchIndex = "Music",
                ResponseGroup = new List<string> { "Images" }
            };

            try
            {
                ItemSearchResponse response = Service.ItemSearch(request);
                // Only the first item's first image set is used, and only if each collection along
                // the path is non-empty.
                if ((response.Items.Count > 0) && (response.Items[0].Item.Count > 0) && (response.Items[0].Item[0].ImageSets.Count > 0) && (response.Items[0].Item[0].ImageSets[0].ImageSet.Count > 0))
                {
                    log.Debug("SearchForAlbumArt - Found album art on Amazon");
                    // The Uri constructor throws UriFormatException on a malformed URL. That
                    // exception is not an AmazonECSException, so it propagates to the caller.
                    result.AlbumArt = new Uri(response.Items[0].Item[0].ImageSets[0].ImageSet[0].MediumImage.URL);
                }
                else
                {
                    log.Debug("SearchForAlbumArt - No match, but exception wasn't thrown");
                    result.Status = AmazonQueryStatus.NoMatch;
                }
            }
            catch (AmazonECSException aws)
            {
                // Only the status is set here; AlbumArt remains unset.
                result.Status = ConvertToQueryStatus(aws);
            }
            return result;
        }

        internal static Binary DownloadAlbumArt(Uri albumArtUri)
        {
            if (albumArtUri == null)
            {
                throw new ArgumentNullException("albumArtUri");
            }

            AuditLog.AddAuditMessage(null, null, Resources.AmazonWebService_DownloadingAlbumArt);

            // Blocks until the whole image is in memory. WebClient errors propagate to the caller,
            // and the client is disposed either way.
            using (WebClient client = new WebClient())
            {
                log.DebugFormat("DownloadAlbumArt - Downloading art from URI: '{0}'", albumArtUri);

                return new Binary(client.DownloadData(albumArtUri));
            }
        }

        /// <summary>
        /// Maps two known error codes: no exact matches becomes NoMatch, and an invalid parameter
        /// value is reported as an invalid access key. Any other code becomes Error.
        /// </summary>
        private static AmazonQueryStatus ConvertToQueryStatus(AmazonECSException amazonException)
        {
            if (amazonException.ErrorCode == "AWS.ECommerceService.NoExactMatches")
            {
                log.Info("ConvertToQueryStatus - Didn't find any matching album art");
                return AmazonQueryStatus.NoMatch;
            }
            if (amazonException.ErrorCode == "AWS.InvalidParameterValue")
            {
                log.Info("ConvertToQueryStatus - Invalid Access key specified.");
                return AmazonQueryStatus.InvalidAccessKey;
            }
            log.Info("ConvertToQueryStatus - Unknown exception.");
            return AmazonQueryStatus.Error;
        }

        /// <summary>
        /// Built once and cached in a static field, so the locale and access key are read only on
        /// first access. Later setting changes take effect only in a new process. An unsupported
        /// locale throws on every access because service stays null.
        /// </summary>
        private static AmazonECS Service
        {
            get
            {
                if (service == null)
                {
                    switch (Settings.Default.AmazonLocale)
                    {
                        case Locale.US:
                            service = new AmazonECSQuery(Settings.Default.AmazonAccessKeyId, null, AmazonECSLocale.US);
                            break;
                        case Locale.UK:
                            service = new AmazonECSQuery(Settings.Default.AmazonAccessKeyId, null, AmazonECSLocale.UK);
                            break;
                        case Locale.DE:
                            service = new AmazonECSQuery(Settings.Default.AmazonAccessKeyId, null, AmazonECSLocale.DE);
                            break;
                        case Locale.FR:
                            service = new AmazonECSQuery(Settings.Default.AmazonAccessKeyId, null, AmazonECSLocale.FR);
                            break;
                        case Locale.JP:
                            service = new AmazonECSQuery(Settings.Default.AmazonAccessKeyId, null, AmazonECSLocale.JP);
                            break;
                        case Locale.CA:
                            service = new AmazonECSQuery(Settings.Default.AmazonAccessKeyId, null, AmazonECSLocale.CA);
                            break;
                        default:
                            throw new NotSupportedException("Unsupported Amazon locale!");
                    }
                }
                return service;
            }
        }

        private static AmazonECS service;

        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(Communicate));
    }
}
