/*
 * Tests for UserData's colour-booster charges and purchase-offer checks, run without the game
 * loop. Each test writes player prefs the way an earlier run would have left them, then builds a
 * fresh UserData through launch and reads back its counters and the stored prefs. Because every
 * launch reads the prefs again, a second launch in the same test sees what the first one wrote.
 */
using System;
using System.Reflection;
using Xunit;

namespace VoxelBlast.Tests
{
    public class UserDataTests
    {
        // The game keys ZPlayerPrefs in GameManager.Awake, which these plain-class tests do not run.
        public UserDataTests() => ZPlayerPrefs.Initialize("test password", "test salt");

        /// <summary>
        /// Stores the date as the string of its ToBinary value, under the given key.
        /// </summary>
        private static void date(string key, DateTime value) => ZPlayerPrefs.SetString(key, value.ToBinary().ToString());

        /// <summary>
        /// Init is where the stored prefs are read and the launch-time charges and day checks are
        /// applied, so every test goes through this helper rather than a bare constructor.
        /// </summary>
        private static UserData launch()
        {
            UserData user = new UserData();
            user.Init();
            return user;
        }

        // A returning player who last played today, holding the given charges.
        private static void returning(int boosters, bool subscribed, DateTime? lastRefill)
        {
            // The install date is three days back and the last run is now, so this launch counts
            // as the same day as the last one.
            date("installDate", DateTime.Now.AddDays(-3));
            date("lastRunDate", DateTime.Now);
            ZPlayerPrefs.SetInt("colorBoostersCount", boosters);
            if (subscribed)
            {
                date("subscriptionEndDate", DateTime.Now.AddDays(7));
            }
            if (lastRefill.HasValue)
            {
                date("lastColorBoosterRefill", lastRefill.Value);
            }
        }

        [Fact]
        public void SubscribersGetAChargePerRoundedHourOnLaunch()
        {
            using GameSession session = GameSession.Bare();
            // 1.6 hours rounds to 2 charges, so the count goes from 1 to 3 and the stamp moves
            // forward by exactly 2 hours rather than to now.
            DateTime stamp = DateTime.Now.AddHours(-1.6);
            returning(1, true, stamp);
            Assert.Equal(3, launch().colorBoostersCount);
            Assert.Equal(3, ZPlayerPrefs.GetInt("colorBoostersCount"));
            Assert.Equal(stamp.AddHours(2), UtilsUnity.GetDateTimeFromPlayerPrefs("lastColorBoosterRefill"));
            // the stamp moved on, so launching again at once credits nothing
            Assert.Equal(3, launch().colorBoostersCount);
        }

        [Fact]
        public void LaunchChargesAreCappedAndOnlyForSubscribers()
        {
            using GameSession session = GameSession.Bare();
            // Ten hours have passed, but a non-subscriber gains no charges on launch and keeps 1.
            returning(1, false, DateTime.Now.AddHours(-10));
            Assert.Equal(1, launch().colorBoostersCount);
            // A subscriber with 4 charges gets only one more: ten rounded hours are cut to the cap
            // of 5.
            returning(4, true, DateTime.Now.AddHours(-10));
            Assert.Equal(5, launch().colorBoostersCount);
        }

        [Fact]
        public void ChargesDoNotCarryOverToANewDay()
        {
            using GameSession session = GameSession.Bare();
            returning(4, false, null);
            Assert.Equal(4, launch().colorBoostersCount);
            // Moving the last run back a day clears the 4 charges, both in memory and in the
            // stored prefs.
            date("lastRunDate", DateTime.Now.AddDays(-1));
            Assert.Equal(0, launch().colorBoostersCount);
            Assert.Equal(0, ZPlayerPrefs.GetInt("colorBoostersCount"));
        }

        [Fact]
        public void RunningRefillAddsOneChargeAnHourBelowTheCap()
        {
            using GameSession session = GameSession.Bare();
            returning(2, true, DateTime.Now);
            UserData user = launch();
            FieldInfo stamp = typeof(UserData).GetField("lastColorBoosterRefill", BindingFlags.NonPublic | BindingFlags.Instance);
            // The private stamp is set three hours back. One refill call still adds only a single
            // charge (2 to 3), and a repeated call adds nothing.
            stamp.SetValue(user, (DateTime?)DateTime.Now.AddHours(-3));
            user.HandleColorBoosterRefill();
            Assert.Equal(3, user.colorBoostersCount);
            user.HandleColorBoosterRefill();
            Assert.Equal(3, user.colorBoostersCount);

            // At 5 the refill adds nothing, even with the stamp three hours old.
            user.colorBoostersCount = 5;
            stamp.SetValue(user, (DateTime?)DateTime.Now.AddHours(-3));
            user.HandleColorBoosterRefill();
            Assert.Equal(5, user.colorBoostersCount);
            // With devSubOverride set to 0, the refill leaves a count of 1 unchanged.
            user.devSubOverride = 0;
            user.colorBoostersCount = 1;
            user.HandleColorBoosterRefill();
            Assert.Equal(1, user.colorBoostersCount);
        }

        [Fact]
        public void PurchaseOffersShowOncePerDayEachAndResetProgress()
        {
            using GameSession session = GameSession.Bare();
            UserData user = launch();
            user.finishedModelsCount = 3;
            user.paintedVoxelsCount = 300;
            // Three finished models and 300 painted voxels trigger the Amazing offer first, and
            // both counters go back to 0.
            Assert.True(user.CheckAndResetPopupPurchaseDialogPending(out PurchaseDialog.Type type));
            Assert.Equal(PurchaseDialog.Type.Amazing, type);
            Assert.Equal((0, 0), (user.finishedModelsCount, user.paintedVoxelsCount));

            user.finishedModelsCount = 3;
            user.paintedVoxelsCount = 299;
            // 299 voxels is one short, so nothing shows; at 300 the other offer, YouDeserve, comes
            // up.
            Assert.False(user.CheckAndResetPopupPurchaseDialogPending(out type));
            user.paintedVoxelsCount = 300;
            Assert.True(user.CheckAndResetPopupPurchaseDialogPending(out type));
            Assert.Equal(PurchaseDialog.Type.YouDeserve, type);

            user = launch();
            user.finishedModelsCount = 5;
            user.paintedVoxelsCount = 500;
            // A new launch on the same day shows neither offer again, even with higher counts.
            Assert.False(user.CheckAndResetPopupPurchaseDialogPending(out type));

            // Backdating the Amazing offer's date by a day lets three finished models trigger it
            // again.
            date("lastFinishedModelsPopupDate", DateTime.Now.AddDays(-1));
            user = launch();
            user.finishedModelsCount = 3;
            Assert.True(user.CheckAndResetPopupPurchaseDialogPending(out type));
            Assert.Equal(PurchaseDialog.Type.Amazing, type);
        }
    }
}
