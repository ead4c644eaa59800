/*
 * Code-behind for the product property panel. Its two link handlers read the focused product from
 * the shared Main instance and hand the matching document link to
 * ExternalApplicationUtils.OpenLink.
 */
using System.Windows.Controls;
using System.Windows.Input;
using CalviRen_UI.apps;

namespace CalviRen_UI.Views
{
    /// <summary>
    /// Interaction logic for PropertyView.xaml
    /// </summary>
    public partial class PropertyView : UserControl {
        private readonly Main main;

        public PropertyView(Main main) {
            this.main = main;
            InitializeComponent();

            // The assembling-instructions link starts collapsed, so only the data sheet link is
            // visible once the control has been built.
            PropertyLabel_LinkAssembling.Visibility = System.Windows.Visibility.Collapsed;
        }
        
        void PropertyLabel_LinkDataSheet_MouseLeftButtonUp (object sender, MouseButtonEventArgs e) {
            // With no focused product there is no link to open, and the click does nothing.
            if (this.main.FocusedProduct == null) return;
            string url = this.main.FocusedProduct.ProductImage.Product.dataSheetURL;
            ExternalApplicationUtils.OpenLink(url, e);
        }

        void PropertyLabel_LinkAssembling_MouseLeftButtonUp (object sender, MouseButtonEventArgs e) {
            if (this.main.FocusedProduct == null)
                return;
            string url = this.main.FocusedProduct.ProductImage.Product.assemblingInstructionsURL;
            ExternalApplicationUtils.OpenLink(url, e);
        }
    }
}
