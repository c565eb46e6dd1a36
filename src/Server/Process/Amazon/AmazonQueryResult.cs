using System;

namespace Server.Process.Amazon
{
    /// <summary>
    /// Result of album art query.
    /// </summary>
    internal class AmazonQueryResult
    {
        /// <summary>
        /// Gets or sets the status.
        /// </summary>
        /// <value>The status.</value>
        public AmazonQueryStatus Status { get; set; }

        /// <summary>
        /// Gets or sets the album art.
        /// </summary>
        /// <value>The album art.</value>
        public Uri AlbumArt { get; set; }
    }
}
