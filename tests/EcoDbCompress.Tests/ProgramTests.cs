/*
 * Tests the compression tool end to end by launching its built assembly as a separate dotnet
 * process inside a fresh temporary folder. They check only the console text and the files the tool
 * leaves behind. MakeGame seeds a Game.db with three collections, Run executes the tool there, and
 * each test then inspects CollectionsToRemove.json and Game_output.db.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using LiteDB;
using Newtonsoft.Json;
using Xunit;

namespace EcoDbCompress.Tests
{
    public class ProgramTests
    {
        private static string Run(string folder)
        {
            // The tool is found beside the test assembly, and its working directory is the seeded
            // folder, so it looks for Game.db there.
            var start = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "EcoDbCompress.dll"))
            {
                WorkingDirectory = folder,
                RedirectStandardInput = true,
                RedirectStandardOutput = true
            };
            using (var process = Process.Start(start))
            {
                // Closing standard input makes any read by the tool get end of input instead of
                // waiting for keys that never come.
                process.StandardInput.Close();
                // Reading all output before WaitForExit avoids a stall if the child fills the pipe
                // buffer.
                var output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }

        private static string MakeGame()
        {
            var folder = Directory.CreateTempSubdirectory().FullName;
            // Disposing the database before returning releases the file for the child process.
            using (var db = new LiteDatabase(Path.Combine(folder, "Game.db")))
            {
                // Players gets two documents and the other collections one each, matching the
                // counts checked in the copy test.
                db.GetCollection("Players").Insert(new[] { new BsonDocument(), new BsonDocument() });
                db.GetCollection("Logs").Insert(new BsonDocument());
                db.GetCollection("Trees").Insert(new BsonDocument());
            }
            return folder;
        }

        [Fact]
        public void FirstRunMapsEveryCollectionToFalse()
        {
            var folder = MakeGame();
            Run(folder);

            var config = JsonConvert.DeserializeObject<Dictionary<string, bool>>(File.ReadAllText(Path.Combine(folder, "CollectionsToRemove.json")));
            Assert.Equal(new Dictionary<string, bool> { ["Logs"] = false, ["Players"] = false, ["Trees"] = false }, config);
            Assert.False(File.Exists(Path.Combine(folder, "Game_output.db")));
        }

        [Fact]
        public void SecondRunCopiesAllButTheCollectionsSetToTrue()
        {
            var folder = MakeGame();
            File.WriteAllText(Path.Combine(folder, "CollectionsToRemove.json"), "{ \"Logs\": true, \"Players\": false, \"Trees\": false }");
            var output = Run(folder);

            Assert.Contains("removed...", output);
            using (var db = new LiteDatabase(Path.Combine(folder, "Game_output.db")))
            {
                // Logs is dropped, while the kept collections keep their counts of 2 and 1.
                Assert.Equal(new[] { "Players", "Trees" }, db.GetCollectionNames().OrderBy(name => name));
                Assert.Equal(2, db.GetCollection("Players").Count());
                Assert.Equal(1, db.GetCollection("Trees").Count());
            }
        }

        [Fact]
        public void RefusesWhenOutputExistsOrGameIsMissing()
        {
            var folder = MakeGame();
            File.WriteAllText(Path.Combine(folder, "Game_output.db"), "old output");
            Assert.Contains("Game_output.db file exists! Please remove it first!", Run(folder));
            Assert.Equal("old output", File.ReadAllText(Path.Combine(folder, "Game_output.db")));
            // The tool refuses before writing any config.
            Assert.False(File.Exists(Path.Combine(folder, "CollectionsToRemove.json")));

            var empty = Directory.CreateTempSubdirectory().FullName;
            Assert.Contains("Game.db not exists!", Run(empty));
            Assert.Empty(Directory.GetFileSystemEntries(empty));
        }
    }
}
