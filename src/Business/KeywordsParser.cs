/*
 * Reduces text to its distinct lower-case words, joined by single spaces and returned as an
 * already completed task.
 */
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace GALREVAN.SearchService.Business
{
    public interface IKeywordsParser
    {
        Task<string> ExtractKeywords(string text);
    }

    // the text's words, lower-cased, each once
    public class KeywordsParser : IKeywordsParser
    {
        public Task<string> ExtractKeywords(string text)
        {
            // Splits on runs of characters that are neither letters nor digits and drops the empty
            // pieces left by leading or trailing separators, so "Red apples, red" gives "red
            // apples".
            var words = Regex.Split(text.ToLowerInvariant(), @"[^\p{L}\p{N}]+").Where(word => word.Length > 0).Distinct();
            return Task.FromResult(string.Join(" ", words));
        }
    }
}
