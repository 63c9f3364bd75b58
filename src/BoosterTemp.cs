/// <summary>
/// Plain data holder for a double time value and an int x.
/// </summary>
public class BoosterTemp
{
	public double time;
	public int x;
}
