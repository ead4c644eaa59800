/*
 * Product tile that shows the article text and, when the image URL is an absolute URI, the product
 * image. It keeps the ProductImage it was built from, so Main can reach the product of a clicked
 * tile.
 */
using System;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using CalviRen_UI.ViewModel;

namespace CalviRen_UI.Views
{
    /// <summary>
    /// Interaction logic for ProductImageView.xaml
    /// </summary>
    public partial class ProductImageView : UserControl {
        public ProductImage ProductImage { get; private set; }

        public ProductImageView(ProductImage productImage) {
            this.ProductImage = productImage;
            InitializeComponent();

            ProductImageView_Article.Text = productImage.Article;
            // Relative, empty or null URLs fail TryCreate and leave the image empty.
            if (Uri.TryCreate(productImage.ImageURL, UriKind.Absolute, out Uri imageUri)) {
                try {
                    ProductImageView_Image.Source = new BitmapImage(imageUri);
                }
                catch (Exception) {
                    // broken image source: show the article only
                }
            }
        }
    }
}
