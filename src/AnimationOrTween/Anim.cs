/*
 * Defines three enums; Direction and DisableCondition share one sign scheme: -1 reverse, 0
 * neutral, 1 forward.
 */
namespace AnimationOrTween
{
    public enum Direction  { Reverse = -1, Toggle = 0, Forward = 1, }
	public enum EnableCondition { DoNothing = 0, EnableThenPlay = 1, IgnoreDisabledState = 2, }
	public enum DisableCondition { DoNotDisable = 0, DisableAfterReverse = -1, DisableAfterForward = 1, }
}
