/// <summary>
/// A visitor's verdict on a showcase price, from too cheap to far too expensive; Ignore means the
/// item was not judged. The value indexes ItemPriceInfo.lastPricePerOpinion, which is saved, so
/// the order must not change.
/// </summary>
public enum ItemPriceValoration
{
	TooCheap,
	Cheap,
	Expensive,
	TooExpensive,
	OverTooExpensive,
	Ignore
}
