/*
 * Normalises a URL path; AddPageCharm registers PageCharmUrlNormalizer by default.
 */
namespace PageCharm;

public interface IPageCharmUrlNormalizer
{
    string NormalizePath(string url);
}
