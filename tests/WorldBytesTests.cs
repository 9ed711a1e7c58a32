/*
 * Checks that HandleWorld.loadFromBytes fills the world from encoded records: single ids, runs
 * with a count, and blocks that carry extra data such as numbers and text. Every cell starts as id
 * 99, so cells the bytes never reach stay visible.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class WorldBytesTests
{
    [Fact]
    public void LoadFromBytesDecodesIdsRunsAndExtraDataAndStopsOnATruncatedRecord()
    {
        HandleWorld hw = new GameObject("world").AddComponent<HandleWorld>();
        hw.world = new _Block[12];
        for (int i = 0; i < hw.world.Length; i++) hw.world[i] = new _Block(99);
        hw.loadFromBytes(new byte[]
        {
            0x00, 0x01, 0x00, 0x02,                                     // ids 1 and 2
            0xFF, 0xFF, 0x00, 0x03, 0x00, 0x02,                         // run: two of 3
            0x00, 0x22, 0x00, 0x05,                                     // 34 disguised as 5
            0xFF, 0xFF, 0x00, 0x23, 0x00, 0x02, 0x00, 0x07, 0x00, 0x08, 0x03, // run: two portals 7 -> 8, rotation 3
            0x00, 0x2A, 0x02, 0x00, 0x48, 0x00, 0x69, 0x01,             // text "Hi", style 1
            0xFF, 0xFF, 0x00, 0x2A, 0x00, 0x01, 0x01, 0x00, 0x41, 0x05, // run: one text "A", style 5
            0x00, 0x01,                                                 // id 1
            0x00, 0x23, 0x00, 0x01,                                     // portal cut short
        });
        ushort[] ids = new ushort[12];
        for (int i = 0; i < 12; i++) ids[i] = hw.world[i].bid;
        // The cut-short portal record writes nothing, so the last two cells keep 99.
        Assert.Equal(new ushort[] { 1, 2, 3, 3, 34, 35, 35, 42, 42, 1, 99, 99 }, ids);
        Assert.Equal(new List<object> { 5 }, hw.world[4].data);
        Assert.Equal(new List<object> { 7, 8, 3 }, hw.world[5].data);
        // The two cells of one run share a single data list rather than holding two copies.
        Assert.Same(hw.world[5].data, hw.world[6].data);
        Assert.Equal(new List<object> { "Hi", 1 }, hw.world[7].data);
        Assert.Equal(new List<object> { "A", 5 }, hw.world[8].data);
        // A plain id gets an empty data list, not the previous block's data.
        Assert.Empty(hw.world[9].data);
    }
}
