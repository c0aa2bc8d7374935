using System.Globalization;

// Stands where the Growthy analytics SDK was set up; the game uses it for the player's country.
public class GrowthyWrapper : Singleton<GrowthyWrapper>
{
	string countryCode;

	public void initGrowthy()
	{
		countryCode = RegionInfo.CurrentRegion.TwoLetterISORegionName;
	}

	public string getContryCode()
	{
		if (countryCode == null)
			initGrowthy();
		return countryCode;
	}
}
