// Замена кода платформы Briraria.Platform.Storage.Blob: хранимое содержимое файла (таблица Blobs).
namespace Briraria.Platform.Storage.Blob;

/// <summary>
/// Содержимое файла; <see cref="Id"/> - дескриптор, на который ссылаются сущности.
/// </summary>
public class BlobRecord
{
    public long Id { get; set; }

    public byte[]? Content { get; set; }
}
