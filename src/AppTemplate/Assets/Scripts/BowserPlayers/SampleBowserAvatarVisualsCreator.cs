namespace Bowser.Core
{
	/// <summary>
	/// Template creator of avatar visuals: a SampleBowserAvatarVisuals from the avatar's visuals data
	/// </summary>
	public class SampleBowserAvatarVisualsCreator : IAvatarVisualsCreator
	{
		private readonly PlayerManager playerManager;

		public SampleBowserAvatarVisualsCreator(PlayerManager playerManager) {
			this.playerManager = playerManager;
		}

		public IBowserAvatarVisuals CreateVisuals(PlayerData avatar) {
			return new SampleBowserAvatarVisuals((SampleBowserAvatarVisualsData)avatar.visualsData, playerManager);
		}
	}
}
