// Stand-in for the Crosstales bad word filter (BWFManager, BadWordManager, the BWF prefab, ManagerMask, Source).
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Crosstales.BWF.Model;

namespace Crosstales.BWF.Model
{
    [System.Flags]
    public enum ManagerMask
    {
        None = 0,
        BadWord = 1,
        Domain = 2,
        Capitalization = 4,
        Punctuation = 8,
        All = BadWord | Domain | Capitalization | Punctuation
    }

    /// <summary>A named list of bad words.</summary>
    public class Source
    {
        public Source(string name, string description, IEnumerable<string> words)
        {
            Name = name;
            Description = description;
            Words = words.ToList();
        }

        public string Name { get; private set; }

        public string Description { get; private set; }

        public List<string> Words { get; private set; }
    }
}

namespace Crosstales.BWF.Manager
{
    /// <summary>
    /// The bad-word manager of the filter's prefab, with a short English list of its own; the lists
    /// are the same for every instance. A word is found inside a text whatever its case and whatever
    /// stands between its letters, so "F.u_c K" and "xxFUCKxx" are both found.
    /// </summary>
    public class BadWordManager : MonoBehaviour
    {
        private static readonly List<Source> _sources = new List<Source>
        {
            new Source("english", "English swear words", new[]
            {
                "fuck", "shit", "cunt", "bitch", "bastard", "wanker", "twat", "bollocks",
                "asshole", "arsehole", "dickhead", "bullshit", "motherfucker", "whore", "slut", "piss"
            })
        };

        public static List<Source> Sources
        {
            get { return new List<Source>(_sources); }
        }

        /// <summary>Whether the text holds a word of the named sources (every source when none is named).</summary>
        public static bool Contains(string text, params string[] sources)
        {
            return GetAll(text, sources).Count > 0;
        }

        public static List<string> GetAll(string text, params string[] sources)
        {
            List<string> found = new List<string>();
            if (string.IsNullOrEmpty(text))
            {
                return found;
            }
            string letters = new string(text.Where(char.IsLetter).Select(char.ToLowerInvariant).ToArray());
            foreach (Source source in _sources)
            {
                if (sources != null && sources.Length > 0 && !sources.Contains(source.Name))
                {
                    continue;
                }
                found.AddRange(source.Words.Where(w => letters.Contains(w) && !found.Contains(w)));
            }
            return found;
        }
    }
}

namespace Crosstales.BWF.Manager
{
    /// <summary>The filter's prefab ("BWF" in Resources): its root carries the bad-word manager.</summary>
    [RequireComponent(typeof(BadWordManager))]
    public class BWF : MonoBehaviour
    {
    }
}

namespace Crosstales.BWF
{
    using Crosstales.BWF.Manager;

    public static class BWFManager
    {
        public static bool Contains(string text, ManagerMask mask = ManagerMask.All, params string[] sources)
        {
            return (mask & ManagerMask.BadWord) != 0 && BadWordManager.Contains(text, sources);
        }

        /// <summary>The sources of the managers in the mask; only the bad-word manager has any.</summary>
        public static List<Source> Sources(ManagerMask mask = ManagerMask.All)
        {
            return (mask & ManagerMask.BadWord) != 0 ? BadWordManager.Sources : new List<Source>();
        }
    }
}
