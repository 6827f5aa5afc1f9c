namespace Soccer
{
	public static class MiniGameManager
	{
		public static class MiniGameType
		{
			public const GameplayManager.MiniGameType Flags = (GameplayManager.MiniGameType)(-1);
		}
	}
}
