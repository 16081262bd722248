namespace Briraria.Platform.PrintService.Requisites.Models
{
    /// <summary>
    /// Папка реквизитов; свойства попадают в неё через <see cref="ModelProperty.FolderName"/>.
    /// </summary>
    /// <param name="Name">Имя папки.</param>
    /// <param name="Title">Заголовок папки.</param>
    /// <param name="ParentName">Имя родительской папки.</param>
    public record RequisiteFolder(string Name, string Title, string ParentName);
}
