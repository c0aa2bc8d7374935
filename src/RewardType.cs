/// <summary>
/// Eight reward kinds numbered 0 to 7; RewardTypeMax, 8, equals their count.
/// </summary>
public enum RewardType
{
    RewardStardust = 0,
    RewardStarCrystal,
    RewardLightning,
    RewardCubeBomb,
    RewardVerticalBomb,
    RewardHorizontalBomb,
    RewardNapalm,
    RewardHoming,
    RewardTypeMax
};
