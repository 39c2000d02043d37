// Stand-in for MODI's text search: it looks for the pattern's words among the words of one page's
// recognized text.
using System;

namespace MODI
{
    public interface IMiSelectableItem
    {
    }

    public interface MiDocSearch
    {
        void Initialize(Document doc, string pattern, int pageNum, int wordIndex, bool startAfterIndex, bool backward,
            bool matchMinus, bool matchFullHalfWidthForm, bool matchHiraganaKatakana, bool ignoreSpace);
        void Search(object callback, ref IMiSelectableItem result);
    }

    public class MiDocSearchClass : MiDocSearch
    {
        private class Match : IMiSelectableItem
        {
        }

        private Document doc;
        private string[] pattern;
        private int pageNum;
        private int position;
        private int step;
        private int left;

        /// <summary>
        /// This stub ignores matchMinus, matchFullHalfWidthForm, matchHiraganaKatakana and
        /// ignoreSpace, whereas MODI applies these options.
        /// </summary>
        public void Initialize(Document doc, string pattern, int pageNum, int wordIndex, bool startAfterIndex, bool backward,
            bool matchMinus, bool matchFullHalfWidthForm, bool matchHiraganaKatakana, bool ignoreSpace)
        {
            this.doc = doc;
            this.pattern = Words(pattern);
            this.pageNum = pageNum;
            step = backward ? -1 : 1;
            position = startAfterIndex ? wordIndex + step : wordIndex;
            left = -1;
        }

        public void Search(object callback, ref IMiSelectableItem result)
        {
            var words = Words(doc.Images[pageNum].Layout.Text);
            if (left < 0)
                left = words.Length;
            result = null;
            while (left > 0)
            {
                left--;
                int at = (position % words.Length + words.Length) % words.Length;
                position = at + step;
                int i = 0;
                while (i < pattern.Length && at + i < words.Length
                    && string.Equals(words[at + i], pattern[i], StringComparison.OrdinalIgnoreCase))
                    i++;
                if (i > 0 && i == pattern.Length)
                {
                    result = new Match();
                    return;
                }
            }
        }

        private static string[] Words(string text)
        {
            return text.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
        }
    }
}
