/*
 * Makes slugs from text: lowercase, each run of non-letters and non-digits becomes one hyphen, and
 * outer hyphens are trimmed.
 */
using System.Text.RegularExpressions;

namespace PageCharm;

internal sealed partial class PageCharmSlugGenerator : IPageCharmSlugGenerator
{
    public string GenerateSlug(string value)
    {
        // For example, "Hello, PageCharm!" becomes "hello-pagecharm-" and is trimmed to
        // "hello-pagecharm".
        return NonAlphanumericRuns().Replace(value.ToLowerInvariant(), "-").Trim('-');
    }

    [GeneratedRegex("[^\\p{L}\\p{N}]+", RegexOptions.CultureInvariant)]
    private static partial Regex NonAlphanumericRuns();
}
