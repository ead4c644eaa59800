/*
 * Wraps a list of products so that JSON with a top-level Products array deserializes into it, and
 * joins each product's text with a blank line after it. The constructor starts with an empty list,
 * so ToString returns an empty string when there are no products.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace CalviRen.garsatroProductModel
{
    public class CableTrayProductCollection
    {
        private List<CableTrayProduct> products;

        public List<CableTrayProduct> Products { get => products; set => products = value; }

        public CableTrayProductCollection()
        {
            products = new List<CableTrayProduct>();
        }

        public override string ToString()
        {
            string output = "";
            foreach (CableTrayProduct product in products)
            {
                output += product.ToString() + "\n\n";
            }

            return output;
        }
    }
}
