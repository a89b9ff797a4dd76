/*
 * Tests the rules that decide whether an ad is due for a view: a view limit, a cooldown counted
 * from lastViewTime, an optional permanent hide after a click, and an order that puts the least
 * recently seen ads first. Each test boots a session first. A new Ad built with an id that was
 * used before picks up that id's earlier views, so the view state outlives the object. The last
 * test runs against a local server and checks that the startup popup, ad 3, is logged once across
 * a restart.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace VoxelBlast.Tests
{
    public class AdsDataTests
    {
        /// <summary>
        /// Builds an Ad from a one-element XML node with a fixed mediaUrl, url and
        /// minSecondsToView. The caller's attributes go in just before the self-closing tag.
        /// </summary>
        private static AdsDataManager.Ad ad(int id, string attributes)
        {
            return new AdsDataManager.Ad(id, TestModels.Node("<Ad id=\"" + id + "\" mediaUrl=\"example.com/a.png\" url=\"https://example.com\" minSecondsToView=\"3\" " + attributes + "/>"));
        }

        [Fact]
        public void AnAdStopsAfterItsViewLimit()
        {
            using GameSession session = GameSession.Boot();
            // A zero cooldown leaves only the count as a limit. With viewsAmount 2 the ad is
            // pending at 0 and 1 views and stops at 2.
            AdsDataManager.Ad limited = ad(71, "viewsAmount=\"2\" cooldownIntervalMinutes=\"0\"");
            Assert.Equal("http://example.com/a.png", limited.mediaUrl);
            Assert.True(limited.IsPendingView());
            limited.OnView();
            Assert.True(limited.IsPendingView());
            limited.OnView();
            Assert.False(limited.IsPendingView());
        }

        [Fact]
        public void ACooldownHoldsAViewedAdBack()
        {
            using GameSession session = GameSession.Boot();
            // A 60-minute cooldown holds the ad back straight after a view, still at 59 minutes
            // and not at 61, while only 1 of its 3 views is used.
            AdsDataManager.Ad cooling = ad(72, "viewsAmount=\"3\" cooldownIntervalMinutes=\"60\"");
            cooling.OnView();
            Assert.False(cooling.IsPendingView());
            cooling.lastViewTime = DateTime.Now.AddMinutes(-59);
            Assert.False(cooling.IsPendingView());
            cooling.lastViewTime = DateTime.Now.AddMinutes(-61);
            Assert.True(cooling.IsPendingView());
        }

        [Fact]
        public void ViewsAreKeptAcrossRestartsUntilReset()
        {
            using GameSession session = GameSession.Boot();
            string attributes = "viewsAmount=\"2\" cooldownIntervalMinutes=\"30\"";
            ad(73, attributes).OnView();
            // A second object for id 73 still sees the first view and its time, so the 30-minute
            // cooldown hides it.
            AdsDataManager.Ad reloaded = ad(73, attributes);
            Assert.False(reloaded.IsPendingView());
            reloaded.lastViewTime = DateTime.Now.AddHours(-1);
            Assert.True(reloaded.IsPendingView());
            reloaded.OnView();
            // The second view uses up viewsAmount 2. A rebuilt object stays hidden even with the
            // cooldown an hour past.
            reloaded = ad(73, attributes);
            reloaded.lastViewTime = DateTime.Now.AddHours(-1);
            Assert.False(reloaded.IsPendingView());

            // ResetViewsData clears the stored counts for id 73, so a new object for it is pending
            // again.
            reloaded.ResetViewsData();
            Assert.True(ad(73, attributes).IsPendingView());
        }

        [Fact]
        public void AClickHidesTheAdForGoodOnlyWhenItAsksTo()
        {
            using GameSession session = GameSession.Boot();
            // The click hides the ad even a day later, with no views used and a 1-minute cooldown
            // long over.
            AdsDataManager.Ad once = ad(74, "viewsAmount=\"5\" cooldownIntervalMinutes=\"1\" dontShowAgainAfterClick=\"1\"");
            once.OnClick();
            once.lastViewTime = DateTime.Now.AddDays(-1);
            Assert.False(once.IsPendingView());
            // Rebuilt without the flag, id 74 stays hidden, so the hide is stored for the id after
            // the click.
            Assert.False(ad(74, "viewsAmount=\"5\" cooldownIntervalMinutes=\"1\"").IsPendingView());

            // With the flag at 0 the click hides nothing, and it starts no cooldown either.
            AdsDataManager.Ad again = ad(75, "viewsAmount=\"5\" cooldownIntervalMinutes=\"1\" dontShowAgainAfterClick=\"0\"");
            again.OnClick();
            Assert.True(again.IsPendingView());
        }

        [Fact]
        public void NeverSeenAdsComeFirstThenTheLongestUnseen()
        {
            using GameSession session = GameSession.Boot();
            AdsDataManager.Ad old = ad(76, "viewsAmount=\"9\" cooldownIntervalMinutes=\"0\""), recent = ad(77, "viewsAmount=\"9\" cooldownIntervalMinutes=\"0\""), fresh = ad(78, "viewsAmount=\"9\" cooldownIntervalMinutes=\"0\"");
            old.lastViewTime = DateTime.Now.AddDays(-2);
            recent.lastViewTime = DateTime.Now.AddMinutes(-5);
            List<AdsDataManager.Ad> ads = new List<AdsDataManager.Ad> { recent, old, fresh };
            // Never-viewed 78 sorts first, then 76 seen two days ago, then 77 seen five minutes
            // ago.
            ads.Sort((a, b) => a.CompareLastViewDateTo(b));
            Assert.Equal(new[] { 78, 76, 77 }, ads.Select(a => a.id));
        }

        [Fact]
        public void TheStartupPopupIsShownOnceAndNotAfterARestart()
        {
            using GameSession session = GameSession.Boot(withServer: true);
            Assert.True(session.Wait(() => session.Log.Contains("AdView {adId=3}"), 15), "the startup popup was not shown");
            session.Restart();
            // Waits for the three ads to load again, so the log check that follows isn't made
            // before the popup could reappear.
            Assert.True(session.Wait(() => AdsDataManager.GetInstance().GetAdsCount() == 3, 10));
            session.Frames(5);
            Assert.Single(session.Log.Split('\n'), line => line.Contains("AdView {adId=3}"));
        }
    }
}
