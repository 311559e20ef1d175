namespace GameCodeShared
{
    // Only serialised fields will get written to/read from storage (i.e. don't use properties with simple backing stores)
    public class ShopItemHistory
    {
        /// <summary>
        /// Set to true each time GameState.AddToShop lists the item.
        /// </summary>
        public bool New;
    };
}
