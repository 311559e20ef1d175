/*
 * Tracks achievements on top of GameState's earned flags. The static constructor lists every
 * AchievementID value from AFriendForLife to WildlifeGuru together with a formatted name.
 * EnsureAward marks an achievement only if it is not yet earned, and EnsureEnvironmentAward maps a
 * visited environment to its achievement. TestAward grants an achievement when its condition in
 * TryAwardConditions holds against the current game state.
 */
using System.Collections.Generic;

namespace GameCodeShared
{
	public class AchievementManager
	{
		static List<AchievementID> s_ids;
		static Dictionary<AchievementID, string> s_names;

		static AchievementManager()
		{
			s_ids = new List<AchievementID>();
			s_names = new Dictionary<AchievementID, string>();

			// Covers every integer value from AFriendForLife to WildlifeGuru inclusive. A value of
			// 7 is named Achievement_07_ followed by its enum name.
			for( AchievementID id = AchievementID.AFriendForLife; id <= AchievementID.WildlifeGuru; ++id )
			{
				s_ids.Add( id );
				s_names[ id ] = string.Format( "Achievement_{0:00}_{1}", (int)id, id.ToString() );
			}
		}

		public static void Initialise()
		{
		}

		public static bool HasAwarded( AchievementID _id )
		{
			return GameState.IsAchievementEarned( _id );
		}

		private static void GrantAward( AchievementID _id )
		{
			GameState.MarkAchievementEarned( _id );
		}

		public static void EnsureAward( AchievementID _id )
		{
			if( !HasAwarded( _id ) )
			{
				GrantAward( _id );
			}
		}

		public static void EnsureEnvironmentAward( UnlockableItemID _envID )
		{
			switch( _envID )
			{
				case UnlockableItemID.Environment_Beach:
					{
						EnsureAward( AchievementID.HitTheSurf );
					}
					break;
					
				case UnlockableItemID.Environment_CherryBlossom:
					{
						EnsureAward( AchievementID.UnderTheFallingBlossom );
					}
					break;

				case UnlockableItemID.Environment_Glacier:
					{
						EnsureAward( AchievementID.Mountaineer );
					}
					break;
					
				// Glade carries no achievement, and neither does any environment without a case
				// here.
				case UnlockableItemID.Environment_Glade:
					{
					}
					break;
					
				case UnlockableItemID.Environment_Jungle:
					{
						EnsureAward( AchievementID.Archaeologist );
					}
					break;
					
				case UnlockableItemID.Environment_MountainLake:
					{
						EnsureAward( AchievementID.TheHillsAreAlive );
					}
					break;
			}
		}

		/// <summary>
		/// True when every defined value in the inclusive range is unlocked. Undefined values in
		/// gaps are skipped, and a range with _first after _last returns true.
		/// </summary>
		static bool GotAllItemRange( UnlockableItemID _first, UnlockableItemID _last )
		{
			for( UnlockableItemID willYouPleaseCompleteMe = _first; willYouPleaseCompleteMe <= _last; ++willYouPleaseCompleteMe )
			{
				if(	System.Enum.IsDefined(typeof(UnlockableItemID), willYouPleaseCompleteMe)
					&& !GameState.UnlockedItems.ContainsKey(willYouPleaseCompleteMe)
				)
				{
					return false;
				}
			}

			return true;
		}

		static bool TryAwardConditions( AchievementID _id )
		{
			switch( _id )
			{
				// Any challenge whose best medal lies between Bronze and Gold inclusive, by enum
				// order, qualifies.
				case AchievementID.AGreatStart:
					{
						foreach( ChallengeHistory history in GameState.UnlockedChallenges.Values )
						{
							if ( history.BestMedal >= ChallengeHistory.Medal.Bronze && history.BestMedal <= ChallengeHistory.Medal.Gold )
							{
								return true;
							}
						}

						return false;
					}

				case AchievementID.PiecesofFlair:
					{
						return GameState.Cat.Collar != UnlockableItemID.Collar_None;
					}

				// Needs at least one food and at least one cleaning item from these ranges, each
				// used at least once.
				case AchievementID.AnimalCarer:
					{
						bool haveToy = false, haveFood = false;

						for( StackableItemID id = StackableItemID.Food_Banana; id <= StackableItemID.Food_ChickenDrumstick; ++id )
						{
							if ( GameState.StackableItems.ContainsKey( id ) && GameState.StackableItems[ id ].History.PlayCount > 0 )
							{
								haveFood = true;
								break;
							}
						}

						for( UnlockableItemID id = UnlockableItemID.Cleaning_NylonBrush; id <= UnlockableItemID.Cleaning_SpongePaw; ++id )
						{
							if ( GameState.UnlockedItems.ContainsKey( id ) && GameState.UnlockedItems[ id ].PlayCount > 0 )
							{
								haveToy = true;
								break;
							}
						}

						return haveFood && haveToy;
					}

				case AchievementID.TreasureHunter:
					{
						return GotAllItemRange( UnlockableItemID.Environment_Beach, UnlockableItemID.Environment_MountainLake );
					}

				// Counts gold medals across the inclusive challenge range; 25 or more qualifies.
				case AchievementID.Champion:
					{	
						uint medalCount = 0;

						for( ChallengeID id = ChallengeID.Tricks_Tutorial_Jump; id <= ChallengeID.PhotoCat_Vacation; ++id )
						{
							if ( GameState.UnlockedChallenges.ContainsKey( id ) && GameState.UnlockedChallenges[ id ].BestMedal == ChallengeHistory.Medal.Gold )
							{
								++medalCount;
							}
						}

						return medalCount >= 25;
					}

				// Every trick in the range must be unlocked and played at least once.
				case AchievementID.TheRingMaster:
					{
						for( TrickID id = TrickID.Jump; id <= TrickID.SittingJump; ++id )
						{
							if( !GameState.UnlockedTricks.ContainsKey( id ) ||
							    GameState.UnlockedTricks[ id ].PlayCount == 0 )
							{
								return false;
							}
						}

						return true;
					}

				case AchievementID.WildlifeGuru:
					{
						return XPManager.CurrentRank >= 20;
					}

				// Achievements with no case here are never granted by TestAward.
				default:
					{
						return false;
					}
			}
		}

		public static void TestAward( AchievementID _id )
		{
			// Conditions are evaluated only for achievements not yet earned.
			if( !HasAwarded( _id ) && TryAwardConditions( _id ) )
			{
				EnsureAward( _id );
			}
		}
	}
}
