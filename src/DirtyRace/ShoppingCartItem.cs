namespace JALVIVIK.DirtyRace
{
    /// <summary>
    /// Product with its count in the shopping cart
    /// </summary>
    public class ShoppingCartItem
    {
        public ShopItem item;
        public int count;

        public ShoppingCartItem(string productID, int count = 1)
        {
            item = GM.Instance.Shop.GetItem(productID);
            // An unknown product leaves item null and count 0; callers must check item before they
            // use it.
            if (item == null)
            {
                return;
            }
            this.count = count;
        }
    }
}
