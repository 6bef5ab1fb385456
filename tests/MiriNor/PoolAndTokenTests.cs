using System.Collections.Generic;
using MiriNor;
using UnityEngine;
using Xunit;

namespace Tests.MiriNor
{
    public class PoolAndTokenTests
    {
        [Fact]
        public void Recycler_reuses_stored_objects_and_recycles_them()
        {
            Kit.Fresh();
            var parent = new GameObject("List").transform;
            var prefab = new GameObject("ButtonPrefab", typeof(RectTransform)).AddComponent<MH_Button>();

            MH_Button first = Recycler.Retrieve("buttons-a", prefab, parent);
            int pressed = 0;
            first.onInteracted.AddListener(() => pressed++);
            ActionToken blocked = first.Do_DisableInput();
            Recycler.Store("buttons-a", first);
            Assert.False(first.gameObject.activeSelf);

            MH_Button again = Recycler.Retrieve("buttons-a", prefab, parent);
            Assert.Same(first, again);
            Assert.True(again.gameObject.activeSelf);
            Assert.Same(parent, again.transform.parent);
            Assert.True(again.Get_IsInputEnabled());                // tokens popped on store
            again.onInteracted.Invoke();
            Assert.Equal(0, pressed);                               // listeners cleared on store
            ActionToken.Do_Return(ref blocked);
            Assert.Null(blocked);

            var list = new List<MH_Button>();
            Recycler.MatchCount(3, ref list, "buttons-a", prefab, parent);
            Assert.Equal(3, list.Count);
            Recycler.MatchCount(1, ref list, "buttons-a", prefab, parent);
            Assert.Single(list);
            UnityHost.RunFrames(1);
            Assert.Equal(2, CountActiveChildren(parent));              // the first button and one of the list
        }

        [Fact]
        public void Recycler_destroys_what_a_full_pool_cannot_keep()
        {
            Kit.Fresh();
            var prefab = new GameObject("Prefab");
            Recycler.CreateRecyclerData("full-pool", 1);
            GameObject a = Recycler.Retrieve("full-pool", prefab);
            GameObject b = Recycler.Retrieve("full-pool", prefab);
            Recycler.Store("full-pool", a);
            Recycler.Store("full-pool", b);
            UnityHost.RunFrames(1);
            Assert.False(a == null);
            Assert.True(b == null);
            Assert.Same(a, Recycler.Retrieve("full-pool", prefab));
        }

        private static int CountActiveChildren(Transform t)
        {
            int n = 0;
            for (int i = 0; i < t.childCount; i++) if (t.GetChild(i).gameObject.activeSelf) n++;
            return n;
        }

        [Fact]
        public void ActionTokenKeeper_reports_changes_and_pops_all_tokens()
        {
            var changes = new List<bool>();
            var keeper = new ActionTokenKeeper(changes.Add);
            ActionToken a = null, b = null;
            keeper.Do_RefreshToken(ref a);
            keeper.Do_RefreshToken(ref b);
            ActionToken first = a;
            keeper.Do_RefreshToken(ref a);                  // the old token is returned
            Assert.NotSame(first, a);
            first.Do_Return();                              // returning twice changes nothing
            Assert.True(keeper.Get_HasTokens());

            var group = new ActionTokenGroup();
            keeper.Do_AddToken(ref group);
            keeper.Do_PopTokens();
            Assert.False(keeper.Get_HasTokens());
            Assert.False(changes[^1]);
            ActionTokenGroup.Do_Return(ref group);
            Assert.Null(group);
        }

        [Fact]
        public void HijackTokenKeeper_gives_the_first_hijacker_until_returned()
        {
            var keeper = new HijackTokenKeeper<string>();
            HijackToken<string> first = null, second = null;
            keeper.Do_RefreshToken("first", ref first);
            keeper.Do_RefreshToken("second", ref second);
            Assert.True(keeper.Get_IsHijacked());
            Assert.Equal("first", keeper.Get_Hijack());
            HijackToken<string>.Do_Return(ref first);
            Assert.Equal("second", keeper.Get_Hijack());
            var group = new HijackTokenGroup<string>("group");
            keeper.Do_AddToken(group);
            keeper.Do_PopTokens();
            Assert.False(keeper.Get_IsHijacked());
        }
    }
}
