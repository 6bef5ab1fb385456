using System;
using System.IO;
using System.Linq;
using CustomNamespace;
using MiriNor;
using MiriNor.MHE;
using UnityEngine;
using Xunit;

namespace Tests.MiriNor
{
    public class PersistenceTests
    {
        [Serializable]
        public class Progress { public int day = 1; public string stable = "new"; }

        [Fact]
        public void SaveManager_saves_loads_and_deletes_files()
        {
            Kit.Fresh();
            Assert.True(SaveManager.Do_Save("progress", new Progress { day = 12, stable = "Oak" }));
            Assert.True(File.Exists(Path.Combine(Application.persistentDataPath, "progress.MH")));
            Assert.True(SaveManager.Get_HasSaveFile("progress"));
            Assert.True((DateTime.Now - SaveManager.Get_LastSaveDate("progress")).TotalMinutes < 1);

            Progress loaded = null;
            Assert.Equal(SaveManager.SaveState.Loaded, SaveManager.Do_MakeSureIsLoaded("progress", ref loaded));
            Assert.Equal(12, loaded.day);
            Assert.Equal("Oak", loaded.stable);

            Assert.True(SaveManager.Do_Save("lines", "a;b", ".csv"));
            Assert.Equal(SaveManager.SaveState.Loaded, SaveManager.Do_Load("lines", out string content, ".csv"));
            Assert.Equal("a;b", content.Trim());

            Assert.True(SaveManager.Do_CreateNewSaveGame("progress", ref loaded));
            Assert.Equal(1, loaded.day);                         // a fresh save game, saved as such
            Progress fresh = null;
            SaveManager.Do_Load("progress", ref fresh);
            Assert.Equal("new", fresh.stable);

            Assert.True(SaveManager.Do_DeleteFile("progress"));
            Assert.False(SaveManager.Get_HasSaveFile("progress"));
            Assert.Equal(default, SaveManager.Get_LastSaveDate("progress"));
        }

        [Fact]
        public void SaveManager_reports_missing_broken_and_unnamed_files()
        {
            Kit.Fresh();
            var kept = new Progress();
            Assert.Equal(SaveManager.SaveState.NotFound, SaveManager.Do_Load("absent", ref kept));
            Assert.Null(kept);
            File.WriteAllText(Path.Combine(Application.persistentDataPath, "broken.MH"), "{not json");
            Progress broken = null;
            Assert.Equal(SaveManager.SaveState.Error, SaveManager.Do_Load("broken", ref broken));
            Assert.Equal(SaveManager.SaveState.Error, SaveManager.Do_Load("absent", out string text, ".txt"));
            Assert.Equal("", text);
            Assert.False(SaveManager.Do_Save(" ", new Progress()));
            Assert.True(SaveManager.Do_DeleteFile("absent"));
        }

        [Fact]
        public void EventStack_queues_events_in_a_file_and_keeps_them_when_posting_fails()
        {
            Kit.Fresh();
            UnityHost.RegisterScene(0, "Menu", () => { });
            EventStack.Do_AddEvent("lesson", "finished lesson 3", new[] { new EventValue { Key = "score", Value = "8" } });
            EventStack.Do_AddEvent(new MHEvent { Type = "login", Description = "player logged in" });

            SavedEvents saved = null;
            Assert.Equal(SaveManager.SaveState.Loaded, SaveManager.Do_Load("eventstack", ref saved));
            Assert.Equal(2, saved.savedEvents.Count);
            Assert.Equal("8", Assert.Single(saved.savedEvents[0].Values).Value);

            // a scene change starts the minute loop that posts the queue; offline the events stay queued
            UnityEngine.SceneManagement.SceneManager.LoadScene(0);
            UnityHost.FrameDeltaTime = 0.5f;
            UnityHost.RunFrames(100);
            Assert.DoesNotContain(UnityHost.Log, l => l.message == "Unable to send events");
            Assert.True(UnityHost.RunUntil(() => UnityHost.Log.Any(l => l.type == LogType.Warning && l.message == "Unable to send events"), 200));
            UnityHost.FrameDeltaTime = 1f / 60f;
            SaveManager.Do_Load("eventstack", ref saved);
            Assert.Equal(2, saved.savedEvents.Count);
        }
    }
}
