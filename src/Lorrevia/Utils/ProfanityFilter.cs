/*
 * Censors text using a word list read lazily from the BadWords text resource on the first
 * CensorText call. Lines starting with // are skipped, and every other line, including blank ones,
 * becomes a word handed to Censor.
 */
using System.IO;
using UnityEngine;
using System.Collections.Generic;

namespace Lorrevia.Utils
{
    public static class ProfanityFilter
    {
        private static Censor censor;

        private static void Initialize()
        {
            var txtAsset = Resources.Load<TextAsset>("BadWords");
            var text = txtAsset.bytes;

            StreamReader stream = new StreamReader(new MemoryStream(text, writable: false));
            List<string> badWords = new List<string>();
            while (!stream.EndOfStream)
            {
                string line = stream.ReadLine();
                if (line.StartsWith("//")) continue;
                badWords.Add(line);
            }
            stream.Dispose();

            censor = new Censor(badWords);
        }

        public static string CensorText(string text)
        {
            if (censor == null)
                Initialize();
            
            return censor.CensorText(text);
        }
    }
}
