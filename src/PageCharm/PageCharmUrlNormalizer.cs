/*
 * Reduces a URL path to lowercase with one leading slash, mapping blank input to "/".
 */
namespace PageCharm;

internal sealed class PageCharmUrlNormalizer : IPageCharmUrlNormalizer
{
    public string NormalizePath(string url)
    {
        if (string.IsNullOrWhiteSpace(url))
        {
            return "/";
        }

        // Example: " /Docs/Intro/ " becomes "/docs/intro", and "///" becomes "/".
        return ("/" + url.Trim().Trim('/')).ToLowerInvariant();
    }
}
