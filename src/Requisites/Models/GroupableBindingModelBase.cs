/*
 * Base for binding models that carry a GroupId in addition to the members inherited from
 * BindingModelBase.
 */
namespace Briraria.Platform.PrintService.Requisites.Models
{
	public abstract class GroupableBindingModelBase : BindingModelBase
	{
		/// <inheritdoc cref="IPropertyBindingModel.GroupId"/>
		public string GroupId { get; set; }

		/// <inheritdoc/>
		public GroupableBindingModelBase()
		{
		}

		/// <inheritdoc/>
		public GroupableBindingModelBase(string id)
			: base(id)
		{
		}
	}
}
