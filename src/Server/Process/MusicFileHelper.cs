/*
 * Maps file extensions to content types and builds ASX 3.0 playlist text for a set of tracks.
 * BuildWplForSongs writes the header with an escaped base address and title, then sorts the tracks
 * and appends one entry per track through BuildEntryForSong. Each entry's relative song link is
 * resolved by the player against the header's BASE HREF, so the two must agree.
 */
using System;
using System.IO;
using System.Linq;
using System.Security;
using System.Text;
using System.Data.Linq;
using System.Collections.Generic;
using log4net;
using Server.Database;
using Server.Extensions.System;

namespace Server.Process
{
    /// <summary>
    /// Helper methods for working with the media database.
    /// </summary>
    internal static class MusicFileHelper
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(MusicFileHelper));
        /// <summary>
        /// Built with the default comparer, so lookups are case-sensitive: ".MP3" is not found and
        /// falls back to the generic binary type.
        /// </summary>
        private static readonly Dictionary<string, string> knownMimeTypes = new Dictionary<string, string>()
        {
            { ".xml", "text/xml" },
            { ".application", "application/x-ms-application" },
            { ".manifest", "application/x-ms-manifest" },
            { ".deploy", "application/octet-stream" },
            { ".htm", "text/html" },
            { ".html", "text/html" },
            { ".mp3", "audio/mpeg" },
            { ".jpg", "image/jpeg" },
            { ".jpeg", "image/jpeg" },
            { ".asf", "video/x-ms-asf" },
            { ".asx", "video/x-ms-asf" },
            { ".wma", "audio/x-ms-wma" },
            { ".wmv", "video/x-ms-wmv" },
            { ".wax", "audio/x-ms-wax" },
            { ".wpl", "application/vnd.ms-wpl" },
            { ".zip", "application/zip" },
            { ".m3u", "audio/x-mpegurl" },
        };

        /// <summary>
        /// Gets the content type for a file based on extension.
        /// </summary>
        /// <param name="fileName">Name of the media file.</param>
        /// <returns>Content type for file.</returns>
        public static string ContentTypeForFile(string fileName)
        {
            // GetExtension keeps the dot, so "c:\music\a.mp3" gives ".mp3"; a name without an
            // extension gives an empty string, which is not a key.
            var extension = Path.GetExtension(fileName);
            if (knownMimeTypes.ContainsKey(extension))
            {
                log.DebugFormat("ContentTypeForFile - File '{0}' has content type '{1}'", fileName, knownMimeTypes[extension]);
                return knownMimeTypes[extension];
            }

            log.DebugFormat("ContentTypeForFile - File '{0}' has unknown content type", fileName);
            // Any unlisted extension is served as generic binary data.
            return "application/octet-stream";
        }

        /// <summary>
        /// Builds WPL for songs.
        /// </summary>
        /// <param name="tracks">The tracks.</param>
        /// <param name="basePath">The base path.</param>
        /// <param name="title">The title.</param>
        /// <returns>WPL as string</returns>
        public static string BuildWplForSongs(EntitySet<Track> tracks, string basePath, string title)
        {
            var builder = new StringBuilder();
            builder.AppendLine("<ASX VERSION=\"3.0\">"); 
            // Escape turns characters such as & and quotes into entities, so "a&b" becomes
            // "a&amp;b" and the attribute stays well formed.
            builder.AppendLine("<BASE HREF=\"{0}\"/>".InvariantFormat(SecurityElement.Escape(basePath)));
            builder.AppendLine("<PARAM NAME=\"AllowShuffle\" VALUE=\"Yes\" />");
            builder.AppendLine("<PARAM NAME=\"CanPause\" VALUE=\"Yes\" />");
            builder.AppendLine("<PARAM NAME=\"CanSeek\" VALUE=\"Yes\" />");
            builder.AppendLine("<PARAM NAME=\"CanSkipBack\" VALUE=\"Yes\" />");
            builder.AppendLine("<PARAM NAME=\"CanSkipForward\" VALUE=\"Yes\" />");
            builder.AppendLine("<PARAM NAME=\"Encoding\" VALUE=\"utf-8\" />");
            builder.AppendLine("<PARAM NAME=\"Prebuffer\" VALUE=\"true\" />");
            builder.AppendLine("<TITLE>" + SecurityElement.Escape(title) + "</TITLE>");

            // Sorts by track number, then by name within the same number. For example, tracks
            // (2,"B"), (1,"Z") and (1,"A") come out as 1 A, 1 Z, 2 B.
            var sortedTracks = tracks.OrderBy(track => track.Number).ThenBy(track => track.Name);
            foreach (var track in sortedTracks)

            {
                log.DebugFormat("BuildWplForSongs - Title: '{0}'; Base path: '{1}'; Track: '{2}'", title, basePath, track.Name);
                builder.AppendLine(BuildEntryForSong(track));
            }

            builder.AppendLine("</ASX>");
            return builder.ToString();
        }

        /// <summary>
        /// Builds the entry for a song.
        /// </summary>
        /// <param name="track">The track.</param>
        /// <returns>XML as string</returns>
        private static string BuildEntryForSong(Track track)
        {
            log.DebugFormat("BuildEntryForSong - Track: '{0}'", track.Name);
            var builder = new StringBuilder();
            // Duration is stored in ticks of 100 ns, so 2,150,000,000 ticks is 215 seconds and is
            // written as "0:3:35", with fields not zero-padded.
            var duration = TimeSpan.FromTicks(track.Duration);
            builder.AppendLine("<ENTRY>");
            // Requires each track to have an Artist, because its name is read directly.
            builder.AppendLine("<AUTHOR>{0}</AUTHOR>".InvariantFormat(SecurityElement.Escape(track.Artist.Name)));
            builder.AppendLine("<TITLE>{0}</TITLE>".InvariantFormat(SecurityElement.Escape(track.Name)));
            builder.AppendLine("<DURATION VALUE=\"{0}:{1}:{2}\"/>".InvariantFormat(duration.Hours, duration.Minutes, duration.Seconds));
            // The numeric id needs no escaping; the relative link is combined with the BASE HREF
            // written in the header.
            builder.AppendLine("<REF href=\"song?id={0}\"/>".InvariantFormat(track.Id));
            builder.AppendLine("</ENTRY>");
            return builder.ToString();
        }
    }
}
