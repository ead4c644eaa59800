/*
 * Fills the labels of a PropertyView with the properties of the selected product, or resets them
 * to placeholders. Units are appended to each value as fixed text.
 */
using System.Windows.Controls;
using CalviRen_UI.Views;

namespace CalviRen_UI.utils
{
    /// <summary>
    /// ViewUtils delivers helper methods for specific WPF controls.
    /// </summary>
    public abstract class ViewUtils
    {
        /// <summary>
        /// A null view is ignored. A null productImageView clears the panel rather than being
        /// treated as an error.
        /// </summary>
        public static void ToggleProductPropertyView(PropertyView pv, ProductImageView productImageView) {
            if (pv == null) return;

            if (productImageView != null)
            {
                // This chain needs ProductImage and its Product to be non-null, otherwise reading
                // the product throws.
                var product = productImageView.ProductImage.Product;
                pv.PropertyView_Header.Content = string.Format("{0}", product.article);
                // Numbers are formatted with the current culture. For example, a height of 60
                // becomes "60 [mm]", and 1.5 may show as "1,5" under a culture that uses a decimal
                // comma.
                pv.PropertyLabel_Height.Content = string.Format("{0} [mm]", product.height);
                pv.PropertyLabel_Width.Content = string.Format("{0} [mm]", product.width);
                pv.PropertyLabel_Length.Content = string.Format("{0} [mm]", product.maxLength);
                pv.PropertyLabel_Thickness.Content = string.Format("{0} [mm]", product.thickness);
                // Cross-section area is labelled in cm² while the other dimensions are labelled in
                // mm.
                pv.PropertyLabel_CrossSectionArea.Content = string.Format("{0} [cm²]", product.crossSectionArea);
                pv.PropertyLabel_Weight.Content = string.Format("{0} [kg]", product.weight);
                pv.PropertyLabel_LoadControlCable.Content = string.Format("{0} [kN/m]", product.distributedLoadControlCable);
                // The line-cable label shows the distributedLoadPowerCable value.
                pv.PropertyLabel_LoadLineCable.Content = string.Format("{0} [kN/m]", product.distributedLoadPowerCable);
                pv.PropertyLabel_MaximumLoad.Content = string.Format("{0} [kN]", product.maximumLoad);
                pv.PropertyLabel_Material.Content = string.Format("{0}", product.material);
                pv.PropertyLabel_MaterialDescription.Content = string.Format("{0}", product.materialDescription);
            }
            else
            {
                // The header falls back to the literal "Properties", and every value shows "---"
                // while keeping its unit, so the panel layout stays the same when nothing is
                // selected.
                pv.PropertyView_Header.Content = string.Format("{0}", "Properties");
                pv.PropertyLabel_Height.Content = string.Format("--- [mm]");
                pv.PropertyLabel_Width.Content = string.Format("--- [mm]");
                pv.PropertyLabel_Length.Content = string.Format("--- [mm]");
                pv.PropertyLabel_Thickness.Content = string.Format("--- [mm]");
                pv.PropertyLabel_CrossSectionArea.Content = string.Format("--- [cm²]");
                pv.PropertyLabel_Weight.Content = string.Format("--- [kg]");
                pv.PropertyLabel_LoadControlCable.Content = string.Format("--- [kN/m]");
                pv.PropertyLabel_LoadLineCable.Content = string.Format("--- [kN/m]");
                pv.PropertyLabel_MaximumLoad.Content = string.Format("--- [kN]");
                pv.PropertyLabel_Material.Content = string.Format("---");
                pv.PropertyLabel_MaterialDescription.Content = string.Format("---");
            }
        }
    }
}
