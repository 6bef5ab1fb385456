/*
 * Checks the unlock catalogue and the unlock manager. Purchasable unlocks must come as one tier
 * per minimum level from 2 to 7, each tier split into required and optional lists. Saved unlock
 * names must parse back into types, with unknown names dropped. Unlocks granted in one manager
 * must survive writing, byte serialisation and reading into a second manager. Each test begins
 * with UnityHost.Reset so static state from an earlier test cannot leak in.
 */
using System.Linq;
using SELTAVEL;
using UnityEngine;
using Xunit;

namespace Tests.GameRules
{
    public class UnlockCatalogueTests
    {
        [Fact]
        public void Purchasable_unlocks_stand_in_one_tier_per_level_split_by_required()
        {
            UnityHost.Reset();
            var tiers = Unlock.Get_PurchaseableUnlocks().ToArray();

            // Enumerable.Range(2, 6) yields 2, 3, 4, 5, 6, 7, so the tiers must come in exactly
            // that ascending order, with no gap or repeat.
            Assert.Equal(Enumerable.Range(2, 6), tiers.Select(t => t.minimumLevel));
            var bought = Unlock.Get_Unlocks().Where(u => u.minimumLevel > 0).ToArray();
            // Every unlock with a level above zero must land in exactly one tier list, so the
            // sizes of all the lists add up to that count.
            Assert.Equal(bought.Length, tiers.Sum(t => t.requiredUnlocks.Count + t.optionalUnlocks.Count));
            foreach (var tier in tiers)
            {
                Assert.All(tier.requiredUnlocks, u => Assert.True(u.isRequired && u.minimumLevel == tier.minimumLevel));
                Assert.All(tier.optionalUnlocks, u => Assert.True(!u.isRequired && u.minimumLevel == tier.minimumLevel));
            }
            Assert.Contains(tiers[0].requiredUnlocks, u => u.unlockType == UnlockType.Employees_Caregivers);
            Assert.DoesNotContain(tiers.SelectMany(t => t.optionalUnlocks), u => u.unlockType == UnlockType.Customers_Pension);
        }

        [Fact]
        public void Saved_unlock_names_parse_back_and_unknown_names_are_skipped()
        {
            UnityHost.Reset();
            // The test expects only Horses_Buy and SocialMedia back, with Horses_Flying and the
            // empty entry skipped rather than causing a failure.
            var unlocks = Unlock.Get_Unlocks(new[] { "Horses_Buy", "SocialMedia", "Horses_Flying", "" }).ToArray();

            // The result is sorted by name so that the order parsing produces does not matter.
            Assert.Equal(new[] { UnlockType.Horses_Buy, UnlockType.SocialMedia }, unlocks.Select(u => u.unlockType).OrderBy(t => t.ToString()));
            Assert.Equal(2, Unlock.Get_Unlock(UnlockType.Horses_Buy).tokenCost);
        }

        [Fact]
        public void Earned_unlocks_survive_the_save_and_buying_needs_talent_points()
        {
            UnityHost.Reset();
            UnityHost.BuildScene(() =>
            {
                new GameObject("TimeManager").AddComponent<TimeManager>();
                new GameObject("UnlockManager").AddComponent<UnlockManager>();
            });
            UnlockManager.Instance.Do_ReadData(new SaveFile());           // a new game
            // The first add of a type reports true, and a repeat of the same type reports false.
            Assert.True(UnlockManager.Instance.Do_AddUnlock(UnlockType.Customers_Pension));
            Assert.False(UnlockManager.Instance.Do_AddUnlock(UnlockType.Customers_Pension));
            Assert.False(UnlockManager.Instance.Do_BuyUnlock(Unlock.Get_Unlock(UnlockType.Horses_Buy)));     // no talent points yet

            var save = new SaveFile();
            UnlockManager.Instance.Do_WriteData(save);
            var loaded = new GameObject("Loaded").AddComponent<UnlockManager>();
            // The save goes to bytes and back before a separate manager reads it, so the check
            // covers the full serialisation path.
            loaded.Do_ReadData(SaveFile.Do_DeserializeFromBytes(SaveFile.Do_SerializeToBytes(save)));
            Assert.True(loaded.Get_HasUnlock(UnlockType.Customers_Pension));
            Assert.False(loaded.Get_HasUnlock(UnlockType.Horses_Buy));
            // UnlockType.None counts as held even though this manager was never given it.
            Assert.True(loaded.Get_HasUnlock(UnlockType.None));
        }
    }
}
