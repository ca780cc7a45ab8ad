using System.Collections.Generic;

namespace UIOverhaul.Products
{
    // Flat product DTO. Mirrors one entry of the response "data" array.
    // Field names deliberately match the wire format so Unity's JsonUtility
    // can deserialise the response without an attribute on every property.
    [System.Serializable]
    public class Product
    {
        public int id;
        public string code;
        public string name;      // Full descriptive name
        public string list_name; // Short catalog-list name
        public string slug;
        public string featured_image;
        public string age;
        public string security_area;
        public string capacity;
        public string drop_height;
        public string lenght;
        public string width;
        public string height;
        public bool popular;

        // Model files. Empty string means not applicable for this product.
        public string fbx_file;
        public string dwg_file;
    }

    // Pagination block inside the products response.
    [System.Serializable]
    public class PaginationInfo
    {
        public int current_page;
        public int last_page;
        public int per_page;
        public int total;
        public bool has_more;
        public string next_page_url;
        public string prev_page_url;
    }

    // Root shape of the products response.
    [System.Serializable]
    public class ProductResponse
    {
        public List<Product> data;
        public PaginationInfo pagination;
    }

    // ────────────────────────────────────────────────
    // Filters endpoint DTOs
    // ────────────────────────────────────────────────

    [System.Serializable]
    public class FilterSubItem
    {
        public int id;
        public string name;
    }

    [System.Serializable]
    public class FilterCategory
    {
        public int id;
        public string name;
        public List<FilterSubItem> sub;
    }

    [System.Serializable]
    public class FilterCollection
    {
        public int id;
        public string name;
        public string slug;
    }

    [System.Serializable]
    public class FilterAge
    {
        public int id;
        public string name;
    }

    [System.Serializable]
    public class FilterActivity
    {
        public int id;
        public string name;
        public string image;
        public int group_id;
    }

    [System.Serializable]
    public class FilterGroup
    {
        public int id;
        public string name;
        public List<FilterSubItem> subitems;
    }

    [System.Serializable]
    public class FilterRange
    {
        public float min;
        public float max;
    }

    [System.Serializable]
    public class FilterRanges
    {
        public FilterRange capacity;
        public FilterRange security_area;
        public FilterRange drop_height;
    }

    [System.Serializable]
    public class FiltersResponse
    {
        public List<FilterCategory> categories;
        public List<FilterCollection> collections;
        public List<FilterAge> ages;
        public List<FilterActivity> activities;
        public List<FilterGroup> groups;
        public FilterRanges ranges;
    }
}
