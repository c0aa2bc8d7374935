// Time helpers: splits a number of seconds into days, hours, minutes and seconds.
public class MathHelper
{
	public const int minInSec = 60;
	public const int hourInSec = 60 * minInSec;
	public const int dayInSec = 24 * hourInSec;

	public class CustomTime
	{
		public int day;
		public int hour;
		public int min;
		public int sec;
	}

	public static CustomTime convertToCustomTime(long totalSec)
	{
		if (totalSec < 0)
			totalSec = 0;

		CustomTime ct = new CustomTime();
		ct.day = (int)(totalSec / dayInSec);
		ct.hour = (int)(totalSec % dayInSec / hourInSec);
		ct.min = (int)(totalSec % hourInSec / minInSec);
		ct.sec = (int)(totalSec % minInSec);
		return ct;
	}
}
