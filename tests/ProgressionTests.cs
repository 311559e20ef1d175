/*
 * Checks the game's progression rules inside the test process: a setup for each challenge the
 * unlock rules name, payouts and medals, a reward item taken out of the shop, unlocks by rank,
 * rank thresholds, saved achievements, the money cap and the distance units. Each test begins with
 * InProcess.NewGame so that the static game state starts fresh.
 */
using GameCodeShared;
using Xunit;

namespace Tests
{
    public class ProgressionTests
    {
        [Fact]
        public void EveryChallengeTheRulesUnlockHasASetupForItsGame()
        {
            InProcess.NewGame();
            // Reads the unlock rules from the game's resource folder; each UnlockChallenge element
            // holds the name of a ChallengeID.
            System.Xml.Linq.XDocument rules = System.Xml.Linq.XDocument.Load(System.IO.Path.Combine(UnityStandIn.Player.ResourcesRoot, "GameLogic", "UnlockRules.xml"));
            int count = 0;
            foreach (System.Xml.Linq.XElement e in rules.Descendants("UnlockChallenge"))
            {
                // Enum.Parse throws on a name that is not a ChallengeID, which fails the test.
                ChallengeID id = (ChallengeID)System.Enum.Parse(typeof(ChallengeID), e.Value);
                IChallengeSetup setup = GameController.GetChallenge(id);
                Assert.Equal(id, setup.ID);
                Assert.NotNull(setup.GoldReward);
                count++;
            }
            // Without this count the loop would pass vacuously if the query found no elements;
            // more than 50 are expected.
            Assert.True(count > 50);
        }

        [Fact]
        public void AChallengeResultGivesItsCoinsItemMedalAndXP()
        {
            InProcess.NewGame();
            GameState.UnlockChallenge(ChallengeID.BallGame_Easy);
            IChallengeSetup challenge = GameController.GetChallenge(ChallengeID.BallGame_Easy);
            uint xpBefore = GameState.XP;

            // Both the bronze and the silver rewards pay out, so the money checked below is the
            // sum of their gold.
            challenge.BronzeReward.GiveRewards();
            challenge.SilverReward.GiveRewards();
            // The finished game records a score exactly at the silver threshold, and
            // IssuePlayerRewards then adds XP and unlocks BallGame_Medium.
            GameState.UnlockedChallenges[ChallengeID.BallGame_Easy].FinishGame(challenge.SilverReward.PointsNeeded, ChallengeHistory.Medal.Silver);
            GameController.IssuePlayerRewards();

            Assert.Equal(challenge.BronzeReward.RewardGold + challenge.SilverReward.RewardGold, GameState.Money);
            Assert.Equal(ChallengeHistory.Medal.Silver, GameState.UnlockedChallenges[ChallengeID.BallGame_Easy].BestMedal);
            // From these steps the XP rises by 150 + 300 = 450 over its value before them.
            Assert.Equal(xpBefore + 150 + 300, GameState.XP);
            Assert.Contains(ChallengeID.BallGame_Medium, GameState.UnlockedChallenges.Keys);
        }

        [Fact]
        public void ARewardItemWaitingInTheShopLeavesTheShopSoTheSaveStillLoads()
        {
            InProcess.NewGame();
            // The last argument is the gold, as the balance of 10 after giving the reward shows,
            // and the same item is waiting in the shop.
            ChallengeReward reward = new ChallengeReward(1, UnlockableItemID.SmallBall_Jigsaw, 10);
            GameState.AddToShop(UnlockableItemID.SmallBall_Jigsaw);

            reward.GiveRewards();
            GameState.Save();
            GameController.SetupNewGame();
            // After the round trip the item is owned and gone from the shop, and the load
            // succeeds.
            GameState.Load();

            Assert.True(GameState.UnlockedItems.ContainsKey(UnlockableItemID.SmallBall_Jigsaw));
            Assert.False(GameState.ShopUnlockableItems.ContainsKey(UnlockableItemID.SmallBall_Jigsaw));
            Assert.Equal(10u, GameState.Money);
        }

        [Fact]
        public void ReachingARankUnlocksItsRewardAndNotTheNextOne()
        {
            InProcess.NewGame();
            CatID? rank2Cat, rank4Cat;
            UnlockableItemID? item;
            UnlockManager.GetUnlocksForRank(2, out rank2Cat, out item);
            UnlockManager.GetUnlocksForRank(4, out rank4Cat, out item);
            // The lookups only report which cat ranks 2 and 4 unlock; Clear empties the manager
            // before Update runs.
            UnlockManager.Clear();

            // 5000 XP reaches rank 2 but not rank 4, so Update unlocks only rank 2's cat and lists
            // it as new.
            GameState.XP = 5000;
            UnlockManager.Update();

            Assert.Equal(2u, XPManager.CurrentRank);
            Assert.True(GameState.UnlockedCats.ContainsKey(rank2Cat.Value));
            Assert.Contains(rank2Cat.Value, UnlockManager.NewCats);
            Assert.False(GameState.UnlockedCats.ContainsKey(rank4Cat.Value));
        }

        [Fact]
        public void RanksFollowTheThresholdsThenOneEvery6000XP()
        {
            InProcess.NewGame();
            // 139999 XP is one short of rank 20's threshold of 140000; above that each rank needs
            // another 6000, so 158000 is rank 23 and the next threshold is 164000.
            GameState.XP = 139999;
            Assert.Equal(19u, XPManager.CurrentRank);
            GameState.XP = 140000;
            Assert.Equal(20u, XPManager.CurrentRank);
            GameState.XP = 140000 + 6000 * 3;
            Assert.Equal(23u, XPManager.CurrentRank);
            uint last, next;
            // It still returns true beyond the last threshold in the table.
            Assert.True(XPManager.GetXPThresholds(out last, out next));
            Assert.Equal(140000u + 6000 * 4, next);
        }

        [Fact]
        public void AnAchievementIsRecordedInTheSave()
        {
            InProcess.NewGame();
            // Being given the beach environment awards HitTheSurf; Save stores it, and Clear wipes
            // the memory so that only Load can bring it back.
            AchievementManager.EnsureEnvironmentAward(UnlockableItemID.Environment_Beach);
            GameState.Save();
            GameState.Clear();
            Assert.False(AchievementManager.HasAwarded(AchievementID.HitTheSurf));

            GameState.Load();

            Assert.True(AchievementManager.HasAwarded(AchievementID.HitTheSurf));
            // Only the awarded achievement comes back: Mountaineer stays unawarded.
            Assert.False(AchievementManager.HasAwarded(AchievementID.Mountaineer));
        }

        [Fact]
        public void MoneyIsCappedAt999999()
        {
            InProcess.NewGame();
            // The sum of 1000040 is capped at 999999.
            MoneyManager.Award(999990);
            MoneyManager.Award(50);
            Assert.Equal(999999u, GameState.Money);
        }

        [Fact]
        public void ScoresInDistanceUnitsFollowTheDevicesMeasures()
        {
            InProcess.NewGame();
            LocalisedText.SafeLoadLanguage("en");
            Host.Activity activity = (Host.Activity)UnityStandIn.Device.JavaClasses["com.unity3d.player.TrueColorActivity"];
            activity.mUseMetric = false;
            // A score of 10 shows as 30 feet on a device that does not use metric, and as 10m on
            // one that does.
            Assert.Equal("30 feet", ChallengeReward.ConvertScore(10, ChallengeScoreType.ShortDistanceUnits));
            activity.mUseMetric = true;
            Assert.Equal("10m", ChallengeReward.ConvertScore(10, ChallengeScoreType.ShortDistanceUnits));
            // Set back to non-metric because every in-process test shares the registered activity.
            activity.mUseMetric = false;
        }
    }
}
