namespace Bowser
{
	using UnityEngine;

	/// <summary>
	/// One-stop shop for preprocessor macros and application-wide constants
	/// </summary>
	public class BowserApplication
	{
		public const string APP_VERSION_PREFIX = "Bowser_v";
		public const int ROOM_MAX_PLAYER_COUNT = 12;
		public const string FIXED_PHOTON_REGION = "us";

		// LoadBalanceClient's room properties
		public const string ROOM_PROP_CODE = "code";

		public const string TEST_MODE_KEY = "bowser_test_mode_key";

		public const string PLAYER_ID_KEY = "b_player_id";
		public const string PLAYER_NAME_KEY = "b_player_name";
		public const string PLAYER_AVATAR_KEY = "b_player_avatar";
		public const string PLAYER_RANK_KEY = "b_player_rank";
		public const string PLAYER_TITLE_KEY = "b_player_title";

		public const int NUM_FLOORS = 1;
		public const int MAX_PUBLIC_ROOM_INSTANCES_PER_FLOOR = 1000;
		public const int PRIVATE_ROOM_CODE_LENGTH = 5;

		private static bool hasCheckedVREnabled;
		private static bool isVREnabled;

		public static bool IsProduction()
		{
#if RG_PROD
			return true;
#else
			return false;
#endif
		}

		public static bool IsEditor()
		{
#if UNITY_EDITOR
			return true;
#else
			return false;
#endif
		}

		public static bool VREnabled
		{
			get
			{
				return true;
			}
		}
		
		public static bool IsQuitting { get; set; }
	}
}
