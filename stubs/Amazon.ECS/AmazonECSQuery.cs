// Stand-in for Amazon's Product Advertising API client library (Amazon.ECS): the query client.
// Amazon's service is out of reach, so it searches a local catalog in its place: the folder named by the
// environment variable AMAZON_ECS_CATALOG, holding cover images named "<Artist> - <Title>.jpg".
namespace Amazon.ECS.Query
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Text.RegularExpressions;
    using Amazon.ECS.Model;

    /// <summary>
    /// Searches the catalog folder for album covers.
    /// </summary>
    public class AmazonECSQuery : AmazonECS
    {
        private readonly string accessKeyId;

        public AmazonECSQuery(string awsAccessKeyId, string awsSecretAccessKey, AmazonECSLocale locale)
        {
            this.accessKeyId = awsAccessKeyId;
        }

        /// <summary>
        /// Finds the catalog image named after the request's artist and title, case-insensitively.
        /// </summary>
        /// <param name="request">The search request.</param>
        /// <returns>One item whose medium image is the catalog image's file address.</returns>
        /// <exception cref="AmazonECSException">The key is malformed, the catalog is missing, or nothing matches.</exception>
        public ItemSearchResponse ItemSearch(ItemSearchRequest request)
        {
            if (this.accessKeyId == null || !Regex.IsMatch(this.accessKeyId, "^[A-Z0-9]{20}$"))
            {
                throw new AmazonECSException("AWS.InvalidParameterValue", "The access key is not a valid value.");
            }

            string catalog = Environment.GetEnvironmentVariable("AMAZON_ECS_CATALOG");
            if (string.IsNullOrEmpty(catalog) || !Directory.Exists(catalog))
            {
                throw new AmazonECSException("AWS.InternalError", "The catalog folder is not available.");
            }

            string name = request.Artist + " - " + request.Title;
            string image = Directory.GetFiles(catalog, "*.jpg").FirstOrDefault(
                file => string.Equals(Path.GetFileNameWithoutExtension(file), name, StringComparison.OrdinalIgnoreCase));
            if (image == null)
            {
                throw new AmazonECSException("AWS.ECommerceService.NoExactMatches", "No exact matches were found.");
            }

            var imageSet = new ImageSet { MediumImage = new Image { URL = new Uri(image).AbsoluteUri } };
            var item = new Item { ImageSets = new List<ImageSets> { new ImageSets { ImageSet = new List<ImageSet> { imageSet } } } };
            return new ItemSearchResponse { Items = new List<Items> { new Items { Item = new List<Item> { item } } } };
        }
    }
}
