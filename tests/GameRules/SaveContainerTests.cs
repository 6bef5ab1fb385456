/*
 * Tests that save info and flags survive turning a SaveFile into bytes and back, and that an empty
 * or missing save reads as never played. SaveFileInfo writes day, level, version and a save date,
 * and flags are read back by their key.
 */
using System.Linq;
using SELTAVEL;
using UnityEngine;
using Xunit;

namespace Tests.GameRules
{
    public class SaveContainerTests
    {
        [Fact]
        public void Save_info_and_flags_survive_the_json_bytes_of_an_online_save()
        {
            UnityHost.Reset();
            var save = new SaveFile();
            // 12 is the game's total days and 4 the level, as the reads below check.
            var info = new SaveFileInfo(12, 4, SaveFileInfo.currentSaveVersion);
            // Stamps the save date, which is read back below and compared with the current UTC
            // year.
            info.Do_SetSaveDate();
            info.Do_WriteData(save);
            // Writes two flags, one true and one false, so the round trip must keep both values
            // and not just the true one.
            new[] { new SaveFlag("hasmetpostman", true), new SaveFlag("stable_small_0", false) }.Do_WriteData(save);

            SaveFile loaded = SaveFile.Do_DeserializeFromBytes(SaveFile.Do_SerializeToBytes(save));

            var read = new SaveFileInfo(loaded);
            Assert.Equal(12, read.GameDate.Get_TotalDays());
            Assert.Equal(4, read.Level);
            Assert.Equal(SaveFileInfo.currentSaveVersion, read.SaveVersion);
            Assert.True(read.Get_HasPlayed());
            Assert.Equal(System.DateTime.UtcNow.Year, read.Get_SaveDate().Year);

            var flags = ReadWriteUtility.Do_ReadData<SaveFlag>(SaveFlag.dataKey, loaded).ToDictionary(f => f.Key, f => f.Flag);
            Assert.Equal(2, flags.Count);
            Assert.True(flags["hasmetpostman"]);
            Assert.False(flags["stable_small_0"]);
        }

        [Fact]
        public void An_empty_or_missing_save_reads_as_not_played()
        {
            UnityHost.Reset();
            var fresh = new SaveFileInfo(0, 0, SaveFileInfo.currentSaveVersion);
            // Reading from null fails and leaves the info unplayed, with DateTime.MinValue as its
            // save date.
            Assert.False(fresh.Do_ReadData(null));
            Assert.False(fresh.Get_HasPlayed());
            Assert.Equal(System.DateTime.MinValue, fresh.Get_SaveDate());

            Assert.False(new SaveFileInfo(new SaveFile()).Get_HasPlayed());
            // A save with no flag records gives an empty sequence rather than null.
            Assert.Empty(ReadWriteUtility.Do_ReadData<SaveFlag>(SaveFlag.dataKey, new SaveFile()));
        }
    }
}
