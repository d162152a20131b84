namespace braraVia.SelraTix
{
	/// <summary>
	/// Kind of an area object. 0 to 3 are the overlay keys stored in the extended data UEBERL
	/// (0 island, 1 overlay, 2 absolute island, 3 exclusion area); Sketch (also Xplan) and Illegal
	/// (also Error) mark areas drawn without a valid code.
	/// </summary>
	public enum PolygonType
	{
		Island = 0,
		Overlay = 1,
		AbsoluteIsland = 2,
		Exclusion = 3, ExclusionArea = 3, OverlayIsland = 3,
		Sketch = 4, Xplan = 4,
		Illegal = 5, Error = 5
	}
}
