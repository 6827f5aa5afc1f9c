public struct WallPattern
{
	public int on;
	public int off;
	public bool active;

	public WallPattern(int on, int off)
	{
		this.on = on;
		this.off = off;
		active = true;
	}
}
