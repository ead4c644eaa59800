/*
 * Product browser panel. It lists the model's products as clickable tiles, shows the properties of
 * the focused tile, edits the filters and hands Revit work to external events. Most buttons raise
 * a handler looked up by name in ExternalEvents.ExternalEventWrappers. For cable tray creation,
 * the focused product and a design behaviour are first set on that handler. Timestamps come from a
 * handler that fills static arrays later, so a one-second timer polls them for about a minute.
 * Applying or resetting filters updates the model's filter and rebuilds the tile list, which also
 * clears the focus.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using CalviRen.dtos;
using CalviRen.externalEventHandler;
using CalviRen.garsatroProductModel;
using CalviRen.garsatroProductModel.filters;
using CalviRen.modeling.cableTrays;
using CalviRen_UI.enums;
using CalviRen_UI.externalEvents;
using CalviRen_UI.utils;
using CalviRen_UI.ViewModel;
using CalviRen_UI.Views;

namespace CalviRen_UI.apps
{
    /// <summary>
    /// Interaction logic for Main.xaml
    /// </summary>
    public partial class Main : UserControl {
        /// <summary>
        /// Shared with the caller. Its filter is reset on construction and changed by the filter
        /// buttons.
        /// </summary>
        private readonly ICableTrayProductModel productModel;
        private readonly PropertyView propertyView;
        private readonly DispatcherTimer timestampTimer;
        /// <summary>
        /// Ticks counted since the last timestamp request; the count is reset on each request.
        /// </summary>
        private int timestampPolls;

        /// <summary>
        /// The highlighted tile, or null. CreateCableTray does nothing while it is null.
        /// </summary>
        public ProductImageView FocusedProduct { get; private set; }

        /// <summary>
        /// productModel must carry a ProductFilter and a Collection, or construction throws
        /// NullReferenceException. The window only gets its title set.
        /// </summary>
        public Main(ICableTrayProductModel productModel, Window window) {
            this.productModel = productModel;
            InitializeComponent();
            window.Title = "GALNEREL product manager";

            propertyView = new PropertyView(this);
            PropertyViewPanel.Content = propertyView;

            // A new DispatcherTimer is not running; only Button_ShowTimestamps_Click starts it.
            timestampTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
            timestampTimer.Tick += TimestampTimer_Tick;

            // Start unfiltered, so the empty filter fields match the model
            productModel.ProductFilter.ResetFilters();
            // The choice lists are built once from Collection.Products as it stands now, so later
            // filtering or a replaced collection does not change them.
            List<CableTrayProduct> products = productModel.Collection.Products;
            Filter_Category.ItemsSource = DistinctValues(products, p => p.productCategory);
            Filter_Type.ItemsSource = DistinctValues(products, p => p.productType);
            Filter_Material.ItemsSource = DistinctValues(products, p => p.material);

            ShowProducts();
            ShowView(Enumerations.View.PROPERTYVIEW);
        }

        /// <summary>
        /// Distinct non-empty values, sorted with the default string comparer; e.g. ["Steel", "",
        /// null, "Alu", "Steel"] gives ["Alu", "Steel"].
        /// </summary>
        private static List<string> DistinctValues(List<CableTrayProduct> products, Func<CableTrayProduct, string> selector) {
            return products.Select(selector).Where(v => !string.IsNullOrEmpty(v)).Distinct().OrderBy(v => v).ToList();
        }

        /// <summary>
        /// Lists the (filtered) products of the model; the focus is cleared.
        /// </summary>
        private void ShowProducts() {
            // The focus is dropped before the rebuild, because the focused tile is about to leave
            // the panel.
            SetFocusedProduct(null);
            ProductPanel.Children.Clear();
            // Each call creates new tiles, each with its own click handler.
            foreach (CableTrayProduct product in productModel.Collection.Products) {
                var productImageView = new ProductImageView(new ProductImage(product));
                productImageView.MouseLeftButtonUp += ProductImageView_MouseLeftButtonUp;
                ProductPanel.Children.Add(productImageView);
            }
        }

        private void SetFocusedProduct(ProductImageView productImageView) {
            // Clearing Background returns the previous tile to its default look instead of fixing
            // a colour.
            if (FocusedProduct != null)
                FocusedProduct.Background = null;
            FocusedProduct = productImageView;
            if (FocusedProduct != null)
                FocusedProduct.Background = Brushes.LightBlue;
            // Also called with null, so the property view can react to losing the focus.
            ViewUtils.ToggleProductPropertyView(propertyView, FocusedProduct);
        }

        private void ShowView(Enumerations.View view) {
            // PROPERTYVIEW and FILTERVIEW each show exactly one panel; any other value hides both.
            PropertyViewPanel.Visibility = view == Enumerations.View.PROPERTYVIEW ? Visibility.Visible : Visibility.Collapsed;
            FilterViewPanel.Visibility = view == Enumerations.View.FILTERVIEW ? Visibility.Visible : Visibility.Collapsed;
        }

        private static ExternalEventWrapper FindExternalEventWrapper(string eventName) {
            // Null when the wrapper list is not set or no wrapper has that name; callers then do
            // nothing.
            return ExternalEvents.ExternalEventWrappers?.Find(wrapper => wrapper.EventName == eventName);
        }

        private static void RaiseExternalEvent(string eventName) {
            // Raise only queues the handler; Revit calls Execute later, so nothing here waits for
            // a result.
            FindExternalEventWrapper(eventName)?.ExternalEvent.Raise();
        }

        private void CreateCableTray(CableTrayCreator.CableTrayDesignBehaviour behaviour) {
            if (FocusedProduct == null) return;
            ExternalEventWrapper wrapper = FindExternalEventWrapper("ExternalEventHandler_CreateCableTray");
            if (wrapper == null) return;

            // The wrapper of this name has to hold an ExternalEventHandler_CreateCableTray; any
            // other handler type throws InvalidCastException.
            var handler = (ExternalEventHandler_CreateCableTray)wrapper.EventHandler;
            // The handler instance is shared, so a second click before Execute runs replaces the
            // first click's product and behaviour.
            handler.Product = FocusedProduct.ProductImage.Product;
            handler.Behaviour = behaviour;
            wrapper.ExternalEvent.Raise();
        }

        void ProductImageView_MouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
            // sender is the tile this handler was attached to in ShowProducts.
            SetFocusedProduct((ProductImageView)sender);
            // Clicking a tile also switches from the filter panel back to the property panel.
            ShowView(Enumerations.View.PROPERTYVIEW);
        }

        void Button_PickPoints_Click(object sender, RoutedEventArgs e) {
            CreateCableTray(CableTrayCreator.CableTrayDesignBehaviour.PICK_POINTS);
        }

        void Button_PickLines_Click(object sender, RoutedEventArgs e) {
            CreateCableTray(CableTrayCreator.CableTrayDesignBehaviour.PICK_LINES);
        }

        void Button_ChangeType_Click(object sender, RoutedEventArgs e) {
            CreateCableTray(CableTrayCreator.CableTrayDesignBehaviour.CHANGETYPE);
        }

        void Button_ImportFamilies_Click(object sender, RoutedEventArgs e) {
            RaiseExternalEvent("ExternalEventHandler_ImportFamiliesFromRFA");
        }

        void Button_CreateSchedule_Click(object sender, RoutedEventArgs e) {
            RaiseExternalEvent("ExternalEventHandler_CreateSchedule");
        }

        void Button_UpdateProducts_Click(object sender, RoutedEventArgs e) {
            // Raised by name only; if no wrapper of that name exists, the click does nothing.
            RaiseExternalEvent("ExternalEventHandler_UpdateProducts");
        }

        void Button_ShowTimestamps_Click(object sender, RoutedEventArgs e) {
            // The handler fills both arrays asynchronously after it ran: clear them and poll
            ExternalEventHandler_ShowTimestamps.DataTimestamps = null;
            ExternalEventHandler_ShowTimestamps.FileMetadata = null;
            TimestampText.Text = "Loading timestamps ...";
            RaiseExternalEvent("ExternalEventHandler_ShowTimestamps");
            // The count restarts so that each new request gets the full waiting time.
            timestampPolls = 0;
            timestampTimer.Start();
        }

        void TimestampTimer_Tick(object sender, EventArgs e) {
            ArticleModificationTimestamp[] dataTimestamps = ExternalEventHandler_ShowTimestamps.DataTimestamps;
            FileMetaData[] fileMetadata = ExternalEventHandler_ShowTimestamps.FileMetadata;
            // Both arrays must have arrived; while either is still null, the tick keeps waiting.
            if (dataTimestamps == null || fileMetadata == null) {
                // Ticks 1 to 59 return here. On tick 60, ++timestampPolls reaches 60, which at one
                // second per tick is about a minute, so the timer stops and the failure text is
                // shown.
                if (++timestampPolls < 60) return;
                timestampTimer.Stop();
                TimestampText.Text = "No timestamps received.";
                return;
            }
            timestampTimer.Stop();

            // One tab-separated line per article, then one per family file, formatted in the
            // current culture.
            var text = new StringBuilder("Product data:\n");
            foreach (ArticleModificationTimestamp timestamp in dataTimestamps)
                text.AppendFormat("{0}\t{1}\n", timestamp.Article, timestamp.Timestamp);
            text.Append("\nRevit families:\n");
            foreach (FileMetaData file in fileMetadata)
                text.AppendFormat("{0}\t{1}\n", file.Name, file.LastModified);
            TimestampText.Text = text.ToString();
        }

        void Button_PropertyView_Click(object sender, RoutedEventArgs e) {
            ShowView(Enumerations.View.PROPERTYVIEW);
        }

        void Button_FilterView_Click(object sender, RoutedEventArgs e) {
            ShowView(Enumerations.View.FILTERVIEW);
        }

        void Button_ApplyFilter_Click(object sender, RoutedEventArgs e) {
            ICableTrayProductFilter filter = productModel.ProductFilter;
            // An unselected combo box yields null through the as cast, which clears that filter.
            filter.ProductCategoryFilter = Filter_Category.SelectedItem as string;
            filter.ProductTypeFilter = Filter_Type.SelectedItem as string;
            filter.ProductMaterialFilter = Filter_Material.SelectedItem as string;
            // Empty or invalid numbers parse to 0 = no filter
            int.TryParse(Filter_Height.Text, out int height);
            int.TryParse(Filter_Width.Text, out int width);
            // double.TryParse uses the current culture, so the machine's settings decide whether
            // "1.5" or "1,5" is accepted. Text that fails gives 0.
            double.TryParse(Filter_MaximumLoad.Text, out double maximumLoad);
            double.TryParse(Filter_LoadControlCable.Text, out double loadControlCable);
            double.TryParse(Filter_LoadLineCable.Text, out double loadLineCable);
            // All values are written before a single ShowProducts call shows the result.
            filter.ProductHeightFilter = height;
            filter.ProductWidthFilter = width;
            filter.ProductMaximumLoadFilter = maximumLoad;
            filter.ProductLoadControlCableFilter = loadControlCable;
            filter.ProductLoadLineCableFilter = loadLineCable;
            ShowProducts();
        }

        void Button_ResetFilter_Click(object sender, RoutedEventArgs e) {
            // The model's filter is reset first, then the form is cleared to match; SelectedIndex
            // -1 leaves no item selected.
            productModel.ProductFilter.ResetFilters();
            Filter_Category.SelectedIndex = -1;
            Filter_Type.SelectedIndex = -1;
            Filter_Material.SelectedIndex = -1;
            Filter_Height.Text = "";
            Filter_Width.Text = "";
            Filter_MaximumLoad.Text = "";
            Filter_LoadControlCable.Text = "";
            Filter_LoadLineCable.Text = "";
            // The rebuild also drops the focus and hides the focused product's properties.
            ShowProducts();
        }
    }
}
