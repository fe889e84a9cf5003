/*
 * Checks PlayerLootData's store of loot keyed by loot id: adding under an existing id replaces
 * that entry, and moving or removing only acts when the given artikul matches, with removal also
 * needing the exact count.
 */
using TelnoFen.MagicCraft.Data;
using UnityEngine;
using Xunit;

public class PlayerLootDataTests
{
    [Fact]
    public void AddLoot_ReplacesSameId_MoveLoot_NeedsMatchingArtikul()
    {
        var data = new PlayerLootData();
        data.AddLoot(1, 10, 5, Vector3.zero);
        data.AddLoot(1, 11, 2, Vector3.one);
        data.AddLoot(2, 10, 1, Vector3.zero);

        Assert.Equal(2, data.lootItems.Count);
        Assert.Equal(11, data.lootItems[1].artikulId);
        Assert.Equal(2, data.lootItems[1].count);

        // Wrong artikul 10 leaves item 1 at Vector3.one, artikul 11 moves it, and unknown id 9
        // adds nothing.
        data.MoveLoot(1, 10, new Vector3(4, 5, 6));
        Assert.Equal(Vector3.one, data.lootItems[1].position);
        data.MoveLoot(1, 11, new Vector3(4, 5, 6));
        Assert.Equal(new Vector3(4, 5, 6), data.lootItems[1].position);
        data.MoveLoot(9, 11, Vector3.zero);
        Assert.Equal(2, data.lootItems.Count);
    }

    [Fact]
    public void RemoveLoot_NeedsMatchingArtikulAndExactCount()
    {
        var data = new PlayerLootData();
        data.AddLoot(1, 10, 5, Vector3.zero);

        // Count 4 of 5, artikul 11 and id 2 each fail and keep the item.
        Assert.False(data.RemoveLoot(1, 10, 4));
        Assert.False(data.RemoveLoot(1, 11, 5));
        Assert.False(data.RemoveLoot(2, 10, 5));
        Assert.True(data.lootItems.ContainsKey(1));

        Assert.True(data.RemoveLoot(1, 10, 5));
        Assert.Empty(data.lootItems);
    }
}
