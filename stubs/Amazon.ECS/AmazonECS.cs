// Stand-in for Amazon's Product Advertising API client library (Amazon.ECS): only the members that
// MusicServer's Communicate class uses. See AmazonECSQuery for what it searches in place of Amazon.
namespace Amazon.ECS
{
    using System;
    using Amazon.ECS.Model;

    /// <summary>
    /// The Amazon E-Commerce Service.
    /// </summary>
    public interface AmazonECS
    {
        /// <summary>
        /// Searches for items.
        /// </summary>
        /// <param name="request">The search request.</param>
        /// <returns>The items found.</returns>
        ItemSearchResponse ItemSearch(ItemSearchRequest request);
    }

    /// <summary>
    /// The Amazon sites that can be searched.
    /// </summary>
    public enum AmazonECSLocale
    {
        US,
        UK,
        DE,
        FR,
        JP,
        CA
    }

    /// <summary>
    /// An error answered by the service.
    /// </summary>
    public class AmazonECSException : Exception
    {
        public AmazonECSException(string errorCode, string message)
            : base(message)
        {
            this.ErrorCode = errorCode;
        }

        /// <summary>
        /// Gets the service's error code, such as "AWS.ECommerceService.NoExactMatches".
        /// </summary>
        public string ErrorCode { get; private set; }
    }
}
