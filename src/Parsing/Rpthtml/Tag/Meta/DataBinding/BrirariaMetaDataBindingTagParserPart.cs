using Briraria.Platform.PrintService.Exceptions;
using Briraria.Platform.PrintService.Localization;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Document;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Field;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Utils;
using Briraria.Platform.PrintService.Requisites;
using Briraria.Platform.PrintService.Requisites.Models;

namespace Briraria.Platform.PrintService.Parsing.Rpthtml.Tag.Meta.DataBinding
{
    /// <summary>
    /// Sets the document's main data model from the "data-binding" meta value: the model name and
    /// the id of the tag that iterates its instances (empty means the whole body).
    /// </summary>
    public class BrirariaMetaDataBindingTagParserPart : IMetaTagParserPart
    {
        public const string MetaIdValue = "data-binding";
        public string MetaId => MetaIdValue;

        private readonly IRequisitesManager _requisitesManager;

        public BrirariaMetaDataBindingTagParserPart(IRequisitesManager requisitesManager)
        {
            _requisitesManager = requisitesManager ?? throw new ArgumentNullException(nameof(requisitesManager));
        }

        public async Task ParseAsync(HtmlTag tag, IDocumentParseContext context, CancellationToken cancellationToken = default)
        {
            var value = BrirariaMetaTagParser.ParseValue<BrirariaMetaDataBindingValue>(tag);
            if (string.IsNullOrWhiteSpace(value?.ModelId))
            {
                throw new TemplateStructureException(Errors.MissingModelName);
            }

            // A document has one main model; a second data-binding meta tag is rejected.
            if (context.RootModel != null)
            {
                throw new TemplateStructureException(Errors.TagCantCallMoreThanOneMainModel);
            }

            // Requisites of the model must be loaded before its data tree is built.
            await _requisitesManager.InitializeAsync(value.ModelId, cancellationToken);

            context.RootModel = new BindModelData
            {
                Name = value.ModelId,
                TagId = value.ModelBind,
                DataTree = new DataTreeComponent(_requisitesManager, value.ModelId)
            };
        }
    }
}
