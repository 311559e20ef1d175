/*
 * Inclusive first and last enum bounds for each group of item, challenge, cat and trick IDs.
 * Callers test whether an ID is in a group with a pair of >= and <= comparisons, which only works
 * while each group's members stay contiguous in the enum.
 */
using System.Security;

namespace GameCodeShared
{
	public class IDs
	{
		public const UnlockableItemID FirstUnlockableItem = UnlockableItemID.Trick_Whistle;
		public const UnlockableItemID FirstSmallBall = UnlockableItemID.SmallBall_BaseballRWB;
		public const UnlockableItemID LastSmallBall = UnlockableItemID.SmallBall_Wooden;
		public const UnlockableItemID FirstLargeBall = UnlockableItemID.LargeBall_Basket;
		public const UnlockableItemID LastLargeBall = UnlockableItemID.LargeBall_Snowball;
		public const UnlockableItemID FirstFlyingDisc = UnlockableItemID.FlyingDisc_HooplaRing;
		public const UnlockableItemID LastFlyingDisc = UnlockableItemID.FlyingDisc_Wheel;
		public const UnlockableItemID FirstSkippingRope = UnlockableItemID.Skipping_Basic;
		public const UnlockableItemID LastSkippingRope = UnlockableItemID.Skipping_Tech;
		/// <summary>
		/// The collar and pendant ranges start at their None member, so a range test counts None as
		/// part of the group.
		/// </summary>
		public const UnlockableItemID FirstCollar = UnlockableItemID.Collar_None;
		public const UnlockableItemID LastCollar = UnlockableItemID.Collar_StitchedPink;
		public const UnlockableItemID FirstPendant = UnlockableItemID.Pendant_None;
		public const UnlockableItemID LastPendant = UnlockableItemID.Pendant_StarGold;
		public const UnlockableItemID FirstCleaningItem = UnlockableItemID.Cleaning_NylonBrush;
		public const UnlockableItemID LastCleaningItem = UnlockableItemID.Cleaning_SpongePaw;
		public const UnlockableItemID FirstEnvironment = UnlockableItemID.Environment_Beach;
		public const UnlockableItemID LastEnvironment = UnlockableItemID.Environment_MountainLake;
		/// <summary>
		/// Same value as LastEnvironment, so the environment group closes the whole unlockable
		/// range.
		/// </summary>
		public const UnlockableItemID LastUnlockableItem = UnlockableItemID.Environment_MountainLake;

		/// <summary>
		/// Some stackable bounds are casts of plain numbers rather than named members.
		/// LastDrinkItem and LastStackableItem hold the same value, so drinks end the stackable
		/// range.
		/// </summary>
		public const StackableItemID FirstStackableItem = (StackableItemID)1000;
		public const StackableItemID FirstFoodItem = StackableItemID.Food_Banana;
		public const StackableItemID LastFoodItem = StackableItemID.Food_ChickenDrumstick;
		public const StackableItemID FirstDrinkItem = StackableItemID.Drink_Water;
		public const StackableItemID LastDrinkItem = (StackableItemID)2002;
		
		public const StackableItemID LastStackableItem = (StackableItemID)2002;

        /// <summary>
        /// Challenges start at the enum's zero value.
        /// </summary>
        public const ChallengeID FirstChallenge = (ChallengeID)0;
        public const ChallengeID LastChallenge = ChallengeID.BallGame_Hard;

        public const CatID FirstActualCat = CatID.Cheetah;
        public const CatID LastActualCat = CatID.SandCat;

        /// <summary>
        /// The cub range has the same bounds as the actual-cat range.
        /// </summary>
        public const CatID FirstCub = CatID.Cheetah;
        public const CatID LastCub = CatID.SandCat;

        public const TrickID FirstTrick = TrickID.Jump;
        public const TrickID LastTrick = TrickID.SittingJump;
        public const TrickID FirstTrickDummy = TrickID.BallerinaDummy;
	}
}
