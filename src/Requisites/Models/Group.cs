namespace Briraria.Platform.PrintService.Requisites.Models
{
	/// <summary>
	/// Группа реквизитов.
	/// </summary>
	public class Group : BindingModelBase
	{
		/// <inheritdoc cref="IPropertyBindingModel.ParentId"/>
		public string ParentId { get; set; }

		/// <inheritdoc/>
		public Group()
		{
		}

		/// <inheritdoc/>
		public Group(string id)
			: base(id)
		{
		}

		/// <inheritdoc/>
		public override object Clone()
			=> new Group
			{
				Id = Id,
				Title = Title,
				Description = Description,
				Visible = Visible,
				ParentId = ParentId,
				Order = Order,
			};
	}
}
