namespace React.Tiles
{
	/// <summary>
	/// Numbers of quarter turns, as a grid placement's rotate times takes them.
	/// </summary>
	public static class RotationAmount
	{
		public const int None = 0;
	}
}
