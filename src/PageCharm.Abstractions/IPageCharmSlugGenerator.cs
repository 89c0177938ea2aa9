/*
 * Turns text into a slug; AddPageCharm registers PageCharmSlugGenerator by default.
 */
namespace PageCharm;

public interface IPageCharmSlugGenerator
{
    string GenerateSlug(string value);
}
