/*
 * Small view-model types for the menu and product list. ItemMenu holds a header with its
 * sub-items, and ProductImage wraps a cable tray product with its image link and article.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using CalviRen.garsatroProductModel;

namespace CalviRen_UI.ViewModel
{
    public class ItemMenu {
        public string Header { get; private set; }
        public List<SubItem> SubItems { get; private set; }
        public UserControl Screen { get; private set; }

        public ItemMenu(string header, List<SubItem> subItems) {
            this.Header = header;
            this.SubItems = subItems;
        }
    }

    public class ProductImage {
        public string ImageURL;
        public string Article;
        public CableTrayProduct Product;

        /// <summary>
        /// ImageURL and Article take the product's values at construction, so later changes to the
        /// product are not reflected in these two fields.
        /// </summary>
        public ProductImage(CableTrayProduct cableTrayProduct) {
            this.ImageURL = cableTrayProduct.imageURL;
            this.Article = cableTrayProduct.article;
            this.Product = cableTrayProduct;
        }
    }
}
