/*
 * Plain entity for a backup record: the stored file's key, name and content type, its kind, an
 * optional provider name and the time it was created.
 */
namespace PageCharm;

/// <summary>
/// Stores a backup record.
/// </summary>
public sealed class CmsBackup
{
    public long Id { get; set; }

    public string StorageKey { get; set; } = string.Empty;

    public string FileName { get; set; } = string.Empty;

    public string ContentType { get; set; } = string.Empty;

    public string Kind { get; set; } = string.Empty;

    public string? ProviderName { get; set; }

    public DateTimeOffset CreatedAt { get; set; }
}
