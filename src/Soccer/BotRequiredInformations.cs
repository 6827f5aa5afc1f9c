/*
 * Gathers a bot's name, level, AI skill level, ids, country code, last match score and ball id.
 */
namespace soccer
{
	public struct BotRequiredInformations
	{
		public string botName;
		public int botLevel;
		public Soccer.Soccer.AISkillLevel botDifficulty;
		public string botId;
		public string botCountryCode;
		public int botLastMatchScore;
		public int ballId;
	}
}
