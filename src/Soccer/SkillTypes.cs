/*
 * Numbers the skill kinds POWER through GLOVES from 0 to 3; TOTAL_SKILLS equals 4, their count.
 */
namespace Soccer
{
	public enum SkillTypes
	{
		POWER = 0,
		ACCURACY,
		CURVE,
		GLOVES,
		TOTAL_SKILLS
	}
}
