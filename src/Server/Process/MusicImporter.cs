/*
 * Rebuilds the music database from library folders on a thread-pool thread. The public call marks
 * the importer busy and queues the work. The worker collects every .mp3 and .wma path, lets Track
 * remove database entries missing from that set, then creates or updates tracks whose file
 * modification time changed. Progress and completion events are raised on the worker thread.
 * syncRoot and isBusy allow one update at a time.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Server.Database;
using Server.Extensions.System;

namespace Server.Process
{
    internal class MusicImporter
    {
        public event EventHandler<ProgressChangedEventArgs> ProgressChanged;
        public event EventHandler<AsyncCompletedEventArgs> Completed;

        public void UpdateFromFoldersAsync(ObservableCollection<string> folders)
        {
            // The busy flag is set inside the lock before queuing, so of two concurrent callers
            // only one starts. The folders collection is enumerated later on the worker thread.
            lock (syncRoot)
            {
                if (isBusy)
                {
                    throw new InvalidOperationException("Another update is already in progress.");
                }
                isBusy = true;
                ThreadPool.QueueUserWorkItem(UpdateFromFolders, folders);
            }
        }

        /// <summary>
        /// Any exception skips the remaining steps and is delivered as the Error of Completed
        /// instead of being thrown. Completed is raised inside the lock before isBusy clears.
        /// Because the lock is reentrant, a Completed handler that starts a new update gets
        /// InvalidOperationException.
        /// </summary>
        private void UpdateFromFolders(object state)
        {
            Exception error = null;
            try
            {
                // Scan folders for media files
                HashSet<string> mediaFiles = ScanFoldersForMediaFiles((ObservableCollection<string>)state);
                // Clear files from database that we didn't find
                CleanDatabase(mediaFiles);
                // Add or update files in database
                InvestigateMediaFiles(mediaFiles);
            }
            catch (Exception e)
            {
                log.Error("UpdateFromFolders - Exception thrown when updating from folders", e);
                error = e;
            }

            lock (syncRoot)
            {
                OnCompleted(new AsyncCompletedEventArgs(error, false, null));
                isBusy = false;
            }
        }

        private HashSet<string> ScanFoldersForMediaFiles(ObservableCollection<string> folders)
        {
            HashSet<string> mediaFiles = new HashSet<string>();
            for (int index = 0; index < folders.Count; index++)
            {
                // Progress is reported before each folder, so with 4 folders it reads 0, 25, 50
                // and 75 and never reaches 100 here.
                int progress = 100 * index / folders.Count;

                OnProgressChanged(new ProgressChangedEventArgs(progress, Properties.Resources.MusicImporter_ScanningFolders));

                log.DebugFormat("ScanFoldersForMediaFiles - '{0}': Scanning '{1}' for media files", progress, folders[index]);
                ScanFolderForMediaFiles(folders[index], mediaFiles, "*.mp3");
                ScanFolderForMediaFiles(folders[index], mediaFiles, "*.wma");
            }

            log.DebugFormat("ScanFoldersForMediaFiles - Found '{0}' media files", mediaFiles.Count);
            return mediaFiles;
        }

        private static void ScanFolderForMediaFiles(string folder, HashSet<string> mediaFiles, string searchPattern)
        {
            // Searches all subdirectories and throws if the folder does not exist, which ends the
            // whole update. Paths are lower-cased with the current culture, so differently cased
            // spellings collapse into one set entry. That lower-cased form is what
            // InvestigateMediaFile looks up as FileName.
            foreach (string mediaFile in Directory.GetFiles(folder, searchPattern, SearchOption.AllDirectories))
            {
                mediaFiles.Add(mediaFile.ToLower(CultureInfo.CurrentCulture));
            }
        }

        private void CleanDatabase(HashSet<string> existingMediaFiles)
        {
            using (MusicDBDataContext db = new MusicDBDataContext())
            {
                log.Debug("CleanDatabase - Cleaning tracks");
                // Track.Clean receives every path found on disk and runs before any file is
                // investigated, using its own short-lived context.
                OnProgressChanged(new ProgressChangedEventArgs(0, Properties.Resources.MusicImporter_Cleaning));
                Track.Clean(db, existingMediaFiles);
            }
        }

        private void InvestigateMediaFiles(HashSet<string> mediaFiles)
        {
            int index = 0;
            foreach (string mediaFile in mediaFiles)
            {
                string mediaFileName = Path.GetFileName(mediaFile);

                // Integer division: the third of 8 files (index 2) reports 100*2/8 = 25. The
                // HashSet's enumeration order is not sorted.
                int progress = 100 * index / mediaFiles.Count;
                OnProgressChanged(new ProgressChangedEventArgs(progress, Properties.Resources.MusicImporter_ScanningMedia.CurrentFormat(mediaFileName)));
                log.DebugFormat("InvestigateMediaFiles - '{0}': Investigating '{1}'", progress, mediaFile);
                InvestigateMediaFile(mediaFile);
                index++;
            }
        }

        private static void InvestigateMediaFile(string mediaFileName)
        {
            try
            {
                using (MusicDBDataContext db = new MusicDBDataContext())
                {
                    // A track is rebuilt when it is not yet in the database or its stored
                    // last-write ticks differ from the file's. Otherwise the tags are not read at
                    // all.
                    long lastWriteTime = new FileInfo(mediaFileName).LastWriteTime.Ticks;
                    Track track = db.Tracks.SingleOrDefault(t => t.FileName == mediaFileName);

                    if ((track == null) || (track.LastWriteTime != lastWriteTime))
                    {
                        log.DebugFormat("InvestigateMediaFile - Creating/Updating '{0}'", mediaFileName);
                        Track.CreateOrUpdate(db, track, mediaFileName, TagLib.File.Create(mediaFileName), lastWriteTime);
                    }
                    else
                    {
                        log.DebugFormat("InvestigateMediaFile - Skipping '{0}'", mediaFileName);
                    }
                }
            }
            catch (Exception e) when (e is TagLib.CorruptFileException || e is TagLib.UnsupportedFormatException)
            {
                log.Error("InvestigateMediaFile - Exception thrown when investigating '" + mediaFileName + "'", e);
            }
        }

        protected virtual void OnProgressChanged(ProgressChangedEventArgs e)
        {
            log.DebugFormat("OnProgressChanged - '{0}': '{1}'", e.ProgressPercentage, e.UserState);
            SendEvent(ProgressChanged, e);
        }

        protected virtual void OnCompleted(AsyncCompletedEventArgs e)
        {
            log.Debug("OnCompleted");
            SendEvent(Completed, e);
        }

        /// <summary>
        /// The caller reads the event field once and passes it in, so the null check and the call
        /// use the same delegate even if subscribers change in between.
        /// </summary>
        private void SendEvent<T>(EventHandler<T> handler, T e) where T: EventArgs
        {
            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// Guarded by syncRoot. It is true from queuing until after Completed has been raised.
        /// </summary>
        private bool isBusy;

        private object syncRoot = new object();

        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(MusicImporter));
    }
}
