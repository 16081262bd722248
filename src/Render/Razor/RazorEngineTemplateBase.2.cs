// System


namespace Briraria.Platform.PrintService.Render.Razor
{
	/// <summary>
	/// Базовый класс для RazorEngine шаблонов с моделью.
	/// </summary>
	/// <typeparam name="T">Тип модели.</typeparam>
	public abstract class RazorEngineTemplateBase<T> : RazorEngineTemplateBase
	{
		/// <summary>
		/// Модель данных, которая используется шаблоном.
		/// </summary>
		public T Model { get; set; }
	}
}
