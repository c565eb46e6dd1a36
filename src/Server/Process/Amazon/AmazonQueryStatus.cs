/*
 * Album-art search outcomes; only OK and NoMatch keep the search timer running.
 */
namespace Server.Process.Amazon
{
    internal enum AmazonQueryStatus
    {
        OK,
        Error,
        NoMatch,
        InvalidAccessKey
    }
}
