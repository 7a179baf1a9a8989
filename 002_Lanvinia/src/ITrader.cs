/// <summary>
/// What shows items in ItemTradeViews: told of a clicked item and of the number of pages.
/// </summary>
public interface ITrader {
	void ItemClicked(ItemTradeView itv);
	void setPageCount(int cnt);
}
