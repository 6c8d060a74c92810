/*
 * Copies a LiteDB database file into a new file, leaving out the collections a JSON config marks
 * for removal. On a run without that config, it writes every source collection name mapped to
 * false and stops, so the user can set true for the collections to drop. On a later run it reads
 * that mapping and copies each collection not marked true into the output file. It stops early if
 * the output file already exists or the source file is missing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using LiteDB;
using Newtonsoft.Json;

namespace EcoDbCompress
{
    class Program
    {
        private const string PACKED_FILENAME = "Game_output.db";
        private const string GAMEFILE = "Game.db";
        private const string CONFIG = "CollectionsToRemove.json";

        /// <summary>
        ///     The collections of game.db, each mapped to whether it should be removed
        /// </summary>
        private static Dictionary<string, bool> mToRemove = new Dictionary<string, bool>();

        static void Main(string[] args)
        {
            Console.WriteLine();
            Console.WriteLine("Eco Database Collection Remover 1.0 - created for dbtools.example and modhub.example");
            Console.WriteLine();
            Console.WriteLine();

            // Stopping here keeps a new run from inserting into documents left in the output by an
            // earlier run.
            if (File.Exists(PACKED_FILENAME))
            {
                Console.WriteLine("{0} file exists! Please remove it first!", PACKED_FILENAME);
                Console.ReadLine();
                return;
            }

            if (!File.Exists(GAMEFILE))
            {
                Console.WriteLine("{0} not exists!", GAMEFILE);
                Console.ReadLine();
                return;
            }

            // The generated config starts with nothing removed, so running again without editing
            // it copies every collection.
            if (!File.Exists(CONFIG))
            {
                using (var db = new LiteDatabase(GAMEFILE))
                {
                    foreach (var name in db.GetCollectionNames())
                        mToRemove.Add(name, false);

                    db.Dispose();
                }

                File.WriteAllText(CONFIG, JsonConvert.SerializeObject(mToRemove, Formatting.Indented));

                Console.WriteLine("Please check {0} and configure the collections which should be removed.", CONFIG);
                Console.ReadLine();
                return;
            }

            mToRemove = JsonConvert.DeserializeObject<Dictionary<string, bool>>(File.ReadAllText(CONFIG));
            using (var dbOld = new LiteDatabase(GAMEFILE))
            {
                using (var dbNew = new LiteDatabase(PACKED_FILENAME))
                {
                    foreach (var collection in dbOld.GetCollectionNames())
                    {
                        Console.WriteLine("{0}  {1} values", collection, dbOld.GetCollection(collection).LongCount());
                        bool remove;
                        // Collections missing from the config, or mapped to false, are copied;
                        // only a true entry drops one. For example, a collection added to the
                        // source after the config was written is kept.
                        if (mToRemove.TryGetValue(collection, out remove) && remove)
                        {
                            Console.WriteLine("removed...");
                            continue;
                        }

                        // All documents of the collection are read and inserted in one call into a
                        // collection of the same name in the output file.
                        var values = dbOld.GetCollection(collection).FindAll();
                        var newCollection = dbNew.GetCollection(collection);
                        newCollection.Insert(values);
                    }
                }

                Console.WriteLine();
                Console.WriteLine("done!");
                Console.ReadLine();
            }
        }
    }
}
