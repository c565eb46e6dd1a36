// Stand-in for Amazon's Product Advertising API client library (Amazon.ECS): the request and response
// classes that MusicServer's Communicate class uses, down to the medium image of an item.
namespace Amazon.ECS.Model
{
    using System.Collections.Generic;

    public class ItemSearchRequest
    {
        public string Artist { get; set; }

        public string Title { get; set; }

        public string SearchIndex { get; set; }

        public List<string> ResponseGroup { get; set; }
    }

    public class ItemSearchResponse
    {
        public List<Items> Items { get; set; }
    }

    public class Items
    {
        public List<Item> Item { get; set; }
    }

    public class Item
    {
        public List<ImageSets> ImageSets { get; set; }
    }

    public class ImageSets
    {
        public List<ImageSet> ImageSet { get; set; }
    }

    public class ImageSet
    {
        public Image MediumImage { get; set; }
    }

    public class Image
    {
        public string URL { get; set; }
    }
}
