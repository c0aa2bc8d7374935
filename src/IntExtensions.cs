// Lets counts be written as score.toMonetaryString() ("1,234").
public static class IntExtensions
{
	public static string toMonetaryString(this int targetNumber)
	{
		return StringHelper.toMonetaryString(targetNumber);
	}
}
