/*
 * Holds one cable tray product record read from JSON and renders it as a readable multi-line text
 * block. Each property is bound to a camelCase JSON key through Newtonsoft's JsonProperty, so
 * renaming a key changes which incoming data lands in that property. Instances are filled when a
 * CableTrayProductCollection is deserialized. The collection filter compares them field by field,
 * so property types decide how matching works.
 */
using CalviRen.utils;
using Newtonsoft.Json;

namespace CalviRen.garsatroProductModel
{
    public class CableTrayProduct
    {
        [JsonProperty("article")]
        public string article { get; set; }

        [JsonProperty("productCategory")]
        public string productCategory { get; set; }

        /// <summary>
        /// Height and width are whole numbers that the filter matches by exact equality. A value of
        /// 0 here can never be selected, because a filter value of 0 means the filter is off.
        /// </summary>
        [JsonProperty("height")]
        public int height { get; set; }

        [JsonProperty("width")]
        public int width { get; set; }

        [JsonProperty("maxLength")]
        public double maxLength { get; set; }

        [JsonProperty("manufacturer")]
        public string manufacturer { get; set; }

        [JsonProperty("productType")]
        public string productType { get; set; }

        [JsonProperty("productDescription")]
        public string productDescription { get; set; }

        [JsonProperty("productNote")]
        public string productNote { get; set; }

        [JsonProperty("material")]
        public string material { get; set; }

        [JsonProperty("materialDescription")]
        public string materialDescription { get; set; }
        /// <summary>
        /// The type validator picks the ladder shape only when this is exactly "Ladder". Any other
        /// value, including null, gives a trough.
        /// </summary>
        [JsonProperty("revitType")]
        public string revitType { get; set; }

        [JsonProperty("thickness")]
        public double thickness { get; set; }

        [JsonProperty("crossSectionArea")]
        public double crossSectionArea { get; set; }

        /// <summary>
        /// The filter keeps a product only when this value is strictly greater than
        /// ProductLoadControlCableFilter.
        /// </summary>
        [JsonProperty("distributedLoadControlCable")]
        public double distributedLoadControlCable { get; set; }

        /// <summary>
        /// The filter compares this value against ProductLoadLineCableFilter and keeps the product
        /// only when it is strictly greater.
        /// </summary>
        [JsonProperty("distributedLoadPowerCable")]
        public double distributedLoadPowerCable { get; set; }

        /// <summary>
        /// The filter keeps a product only when this exceeds the threshold. With a threshold of
        /// 100, a product with maximumLoad 100 is dropped.
        /// </summary>
        [JsonProperty("maximumLoad")]
        public double maximumLoad { get; set; }

        [JsonProperty("weight")]
        public double weight { get; set; }

        [JsonProperty("imageURL")]
        public string imageURL { get; set; }

        [JsonProperty("dataSheetURL")]
        public string dataSheetURL { get; set; }

        [JsonProperty("assemblingInstructionsURL")]
        public string assemblingInstructionsURL { get; set; }

        public override string ToString()
        {
            // Groups the values under Dimensions and Semantics headings, and null strings print as
            // empty text. The last line has no trailing newline, so the collection's ToString
            // supplies the separators between products.
            string output = $"CableTrayProduct: {article}\n" +
                $"    Product category: {productCategory}\n" +
                $"Dimensions:\n" +
                $"    Height: {height}\n" +
                $"    Width: {width}\n" +
                $"    MaxLength: {maxLength}\n" +
                $"Semantics:\n" +
                $"    Manufacturer: {manufacturer}\n" +
                $"    ProductType: {productType}\n" +
                $"    ProductDescription: {productDescription}\n" +
                $"    ProductNote: {productNote}\n" +
                $"    Material: {material}\n" +
                $"    MaterialDescription: {materialDescription}\n" +
                $"    RevitType: {revitType}\n" +
                $"    Thickness: {thickness}\n" +
                $"    CrossSectionArea: {crossSectionArea}\n" +
                $"    DistributedLoadControlCable: {distributedLoadControlCable}\n" +
                $"    DistributedLoadPowerCable: {distributedLoadPowerCable}\n" +
                $"    MaximumLoad: {maximumLoad}\n" +
                $"    Weight: {weight}\n" +
                $"    ImageURL: {imageURL}\n" +
                $"    DataSheetURL: {dataSheetURL}\n" +
                $"    AssemblingInstructionsURL: {assemblingInstructionsURL}";
            return output;
        }


    }

}
