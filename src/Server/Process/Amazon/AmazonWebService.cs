/*
 * Runs a background album-art lookup. On each timer tick it takes one album whose art has not been
 * requested and searches using the album's name and its distinct track artists. It stores any
 * downloaded image bytes and marks the album as requested. Start and Stop are serialized by
 * syncRoot, while isStopping and the manual-reset WaitEvent coordinate them with the tick handler.
 * The handler leaves the timer off once a stop is pending or a search returns an error-type
 * status.
 */
using System;
using System.Data.Linq;
using System.Linq;
using System.Threading;
using log4net;
using Server.Database;
using Server.Properties;

namespace Server.Process.Amazon
{
    internal static class AmazonWebService
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(AmazonWebService));
        /// <summary>
        /// Guards Start and Stop only; OnTimerTick runs without taking it.
        /// </summary>
        private static object syncRoot = new object();
        private static AmazonTimer albumArtTimer;
        /// <summary>
        /// Reset by Start and set by a tick that finds no album or leaves the timer disabled, which
        /// releases a waiting Stop.
        /// </summary>
        private static ManualResetEvent waitEvent;
        private static bool isStopping;

        internal static void Start()
        {
            lock (syncRoot)
            {
                // Without an access key the service is not started, and an audit message is
                // recorded instead.
                if (String.IsNullOrEmpty(Settings.Default.AmazonAccessKeyId))
                {
                    AuditLog.AddAuditMessage(null, null, Resources.AmazonWebService_NoAmazonAccessKey);

                    return;
                }

                if (AlbumArtTimer.Enabled)
                {
                    log.Debug("Start - We're already searching for album art");
                    return;
                }

                log.Debug("Start - Starting Amazon service");

                isStopping = false;
                WaitEvent.Reset();
                AlbumArtTimer.Enabled = true;
            }
        }

        internal static void Stop()
        {
            // Stop does not disable the timer itself. While holding syncRoot it blocks until a
            // tick sees isStopping, leaves the timer off and sets WaitEvent. If WaitEvent is
            // already signalled, it returns at once.
            lock (syncRoot)
            {
                isStopping = true;

                log.Debug("Stop - Waiting for request to finish");
                WaitEvent.WaitOne();
                log.Debug("Stop - Request has finished");
            }
        }

        private static AmazonTimer AlbumArtTimer
        {
            get
            {
                if (albumArtTimer == null)
                {
                    albumArtTimer = new AmazonTimer();
                    albumArtTimer.Elapsed += OnTimerTick;
                }

                return albumArtTimer;
            }
        }

        private static ManualResetEvent WaitEvent
        {
            get
            {
                if (waitEvent == null)
                {
                    // Created signalled, so Stop returns immediately if Start never ran.
                    waitEvent = new ManualResetEvent(true);
                }

                return waitEvent;
            }
        }

        private static void OnTimerTick(object sender, System.Timers.ElapsedEventArgs e)
        {
            try
            {
                using (var dataContext = new MusicDBDataContext())
                {
                    var album = dataContext.Albums.FirstOrDefault(a => a.ArtRequested == false);

                    if (album == null)
                    {
                        log.Debug("OnTimerTick - No new albums");
                        WaitEvent.Set();
                        return;
                    }

                    // Example: an album with tracks by A, A and B searches with artists A and B.
                    var artists = album.Tracks.Select(track => track.Artist.Name).Distinct();

                    var result = SearchForAlbumArt(artists, album.Name);

                    if (result.Status == AmazonQueryStatus.OK)
                    {
                        var imageData = Communicate.DownloadAlbumArt(result.AlbumArt);

                        log.DebugFormat("OnTimerTick - Saving art on album: '{0}'", album.Name);
                        album.Art = imageData;
                    }

                    // The album is flagged even when the search failed or found nothing, so the
                    // next tick picks a different album instead of retrying this one.
                    album.ArtRequested = true;
                    dataContext.SubmitChanges();

                    // Searching continues after OK or NoMatch; Error, InvalidAccessKey or a
                    // pending stop turns the timer off.
                    AlbumArtTimer.Enabled = (!isStopping) &&
                                            ((result.Status == AmazonQueryStatus.OK) || (result.Status == AmazonQueryStatus.NoMatch));
                }
            }
            finally
            {
                // Also runs after an exception, releasing Stop whenever the timer is disabled at
                // this point.
                if (!AlbumArtTimer.Enabled)
                {
                    WaitEvent.Set();
                }
            }
        }

        private static AmazonQueryResult SearchForAlbumArt(System.Collections.Generic.IEnumerable<string> artists, string albumName)
        {
            var result = Communicate.SearchForAlbumArt(artists.ToArray(), albumName);

            // Each non-OK status adds its own audit message; the result is returned unchanged.
            if (result.Status == AmazonQueryStatus.NoMatch)
            {
                AuditLog.AddAuditMessage(null, null, Resources.AmazonWebService_NoMatch);
            }
            else if (result.Status == AmazonQueryStatus.InvalidAccessKey)
            {
                AuditLog.AddAuditMessage(null, null, Resources.AmazonWebService_InvalidAccessKey);
            }
            else if (result.Status == AmazonQueryStatus.Error)
            {
                AuditLog.AddAuditMessage(null, null, Resources.AmazonWebService_Error);
            }

            return result;
        }
    }
}
