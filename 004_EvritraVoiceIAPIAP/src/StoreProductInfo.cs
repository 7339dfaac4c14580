using System.Collections.Generic;

namespace Evritra.Voice.IAP.IAP
{
    /// <summary>
    /// A language add-on as the Store product view shows it: the Store's fields and the category,
    /// header and category order from the SKU's custom developer data.
    /// </summary>
    public class StoreProductInfo
    {
        public string StoreId { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public string BasePrice { get; set; }
        public string DisplayPrice { get; set; }
        public bool IsDiscount { get; set; }
        public string Category { get; set; }
        public string Header { get; set; }
        public List<string> CategoryOrder { get; set; }
    }
}
