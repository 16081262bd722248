using Briraria.Platform.PrintService.Exceptions;
using Briraria.Platform.PrintService.Exceptions.PrintForm;
using Briraria.Platform.PrintService.Extensions;
using Briraria.Platform.PrintService.Localization;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Document;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Field;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Utils;
using Briraria.Platform.PrintService.Requisites;
using Briraria.Platform.PrintService.Requisites.Models;
using Briraria.Platform.PrintService.Requisites.Utils;

namespace Briraria.Platform.PrintService.Parsing.Rpthtml.Tag.Attribute
{
    /// <summary>
    /// Базовый класс для обработки атрибута data-bind*
    /// </summary>
    public abstract class DataBindAttributeParserBase : AttributeParserBase
    {
        /// <summary>
        /// Имя префикса группы атрибутов data-bind.
        /// </summary>
        public const string DataBindPrefix = "briraria-data-bind";

        /// <summary>
        /// Имя атрибута. Указывает путь к свойству внутри модели, выбранной в <see cref="DataBindAttributeParserBase.ModelAttributeName"/>.
        /// </summary>
        public const string PropertyAttributeName = DataBindPrefix + "-property";

        /// <summary>
        /// Имя атрибута. Указывает модель данных, из которой извлекается свойство <see cref="PropertyAttributeName"/>.
        /// Допускается основная модель документа либо статическая расширенная модель.
        /// </summary>
        public const string ModelAttributeName = DataBindPrefix + "-model";

        /// <summary>
        /// Имя атрибута. Указывает имя переменной, к которой должно производиться обращение.
        /// </summary>
        public const string VariableAttributeName = DataBindPrefix + "-variable";

        /// <summary>
        /// Имя атрибута. Указывает ожидаемый тип свойства.
        /// </summary>
        public const string PropertyTypeAttributeName = DataBindPrefix + "-property-type";

        /// <summary>
        /// Имя атрибута. <br />
        /// </summary>
        public const string PropertyDataAttributeName = DataBindPrefix + "-property-data";

        /// <summary>
        /// Менеджер, отвечающий за генерацию запросов к полям модели 
        /// </summary>
#pragma warning disable CS1591
        protected readonly IFieldCallManager CallManager;

        /// <summary>
        /// Used to resolve non-basic models and to build data-tree components from a path.
        /// </summary>
        protected readonly IRequisitesManager RequisitesManager;
#pragma warning restore CS1591

        /// <summary>
        /// Written onto a variable field before inner logic, so every binding of that variable
        /// overwrites its array flag.
        /// </summary>
        protected abstract bool DeploysAsArray { get; }

        /// <summary>
        /// Внутренняя логика обработки для найденного поля.
        /// </summary>
        /// <param name="tag"></param>
        /// <param name="field">Поле, определенное по атрибутам тэга</param>
        /// <param name="callback">Вызывается после пометки атрибута как обработанного</param>
        /// <returns></returns>
        protected abstract Task<IEnumerable<IParsedAttribute>> ApplyInnerLogicAsync(HtmlTag tag, IDocumentParseContext context, HtmlTagReader tagReader, IFieldPointer field, DocumentParserCallback? callback = null, CancellationToken cancellationToken = default);

        /// <summary>
        /// Обязателен ли атрибут <see cref="DataBindAttributeParserBase.PropertyTypeAttributeName"/>. Если true, то при его отсутствии или несовпадении с типом поля бросается <see cref="TemplateStructureException"/>
        /// </summary>
        protected virtual bool PropertyTypeNecessary => false;

        /// <inheritdoc/>
        public DataBindAttributeParserBase(IFieldCallManager callManager, IRequisitesManager requisitesManager)
        {
            // Null checks run at construction so a missing dependency fails here, not in the
            // middle of parsing.
            CallManager = callManager ?? throw new ArgumentNullException(nameof(callManager));
            RequisitesManager = requisitesManager ?? throw new ArgumentNullException(nameof(requisitesManager));
        }

        /// <summary>
        /// Определяет поле по атрибутам модели и свойства либо переменной и передает его во внутреннюю логику обработки.
        /// </summary>
        /// <exception cref="Exceptions.TemplateStructureException">
        /// Входные данные не позволяют построить структуру опрашиваемого документа
        /// </exception>
        protected override async Task<IEnumerable<IParsedAttribute>> ApplyInnerLogicAsync(HtmlTag tag, IDocumentParseContext context, HtmlTagReader tagReader, DocumentParserCallback? callback = null, CancellationToken cancellationToken = default)
        {
            // Read up front, but the model attribute takes priority; the variable is used only
            // when no model attribute is present.
            bool hasVariableAttribute = tag.Attributes.TryGetValue(VariableAttributeName, out string? variableAttributeValue);

            IFieldPointer field;
            if (tag.Attributes.TryGetValue(ModelAttributeName, out string? modelAttributeValue))
            {
                // A model binding needs the document's data model to be declared before this tag.
                if (context.RootModel is null)
                {
                    throw new TemplateStructureException(string.Format(Errors.DataBindBeforeDataModel, tag.Name));
                }

                if (!tag.Attributes.TryGetValue(PropertyAttributeName, out string? propertyAttributeValue))
                {
                    throw new TemplateStructureException(string.Format(Errors.DataBindWithoutModelProperty, tag.Name));
                }

                // The basic model is matched by exact, case-sensitive name; any other name must be
                // a static extended model.
                bool isBasicModel = context.RootModel.Name == modelAttributeValue;
                if (!isBasicModel &&
                    !(RequisitesManager.TryGetModelInfo(modelAttributeValue, out Model? additionalModel) && additionalModel is ExtendedModel { IsStatic: true }))
                {
                    throw new TemplateStructureException(string.Format(Errors.UnknownDataModel, tag.Name, modelAttributeValue));
                }

                bool hasPropertyTypeAttribute = tag.Attributes.TryGetValue(PropertyTypeAttributeName, out string? propertyTypeAttributeValue);
                if (PropertyTypeNecessary && !hasPropertyTypeAttribute)
                {
                    throw new TemplateStructureException(string.Format(Errors.DataBindMustHavePropertyType, tag.Name, propertyAttributeValue));
                }
                // Parsing is case-insensitive; an unknown type name, or a number that names no
                // type, is a template error.
                PropertyType? propertyType = hasPropertyTypeAttribute
                    ? (Enum.TryParse(propertyTypeAttributeValue, true, out PropertyType parsedType) && Enum.IsDefined(parsedType)
                        ? parsedType
                        : throw new TemplateStructureException(Errors.NotSupportedEnumValue, propertyTypeAttributeValue, nameof(PropertyType)))
                    : null;

                // For example, model "Person" with property "Name" gives "Person.Name". An empty
                // property gives "Person.".
                string someDataPath = modelAttributeValue + "." + propertyAttributeValue;

                // An empty property on the basic model binds the whole data tree; extended models
                // always go through path lookup with no tree to extend.
                field = isBasicModel
                    ? String.IsNullOrWhiteSpace(propertyAttributeValue) ? context.RootModel.DataTree : GetOrAddModelElementInTryCatch(context.RootModel.DataTree, someDataPath)
                    : GetOrAddModelElementInTryCatch(null, someDataPath);

                // A type of null never matches here, but that case already threw above when the
                // type is required. Methods of the path ($Length, $First...) decide the type, as
                // the call manager reports it.
                if (PropertyTypeNecessary && (CallManager.GetFieldInfo(field)?.Type ?? field.Type) is var fieldType && fieldType != propertyType)
                {
                    throw new TemplateStructureException(Errors.RequisitePropertyTypeInconsistent, propertyType, someDataPath, fieldType);
                }
            }
            else if (hasVariableAttribute)
            {
                // A null or empty variable set is reported the same way as an unknown name.
                if (!context.Variables.NullableAny() || !context.Variables.TryGetValue(variableAttributeValue!, out Variable? variable))
                {
                    throw new TemplateStructureException(string.Format(Errors.VariableWithNameNotFound, variableAttributeValue));
                }

                // The tag gets its own copy, so the formatters of one tag do not pile up on the
                // shared variable and reach later tags of the same variable; the copy is an array
                // where the tag iterates it, while the shared variable keeps its declared type.
                var tagVariable = (Variable)variable.Clone();
                tagVariable.IsArray = DeploysAsArray;
                field = tagVariable;
            }
            else
            {
                throw new TemplateStructureException(string.Format(Errors.DataBindWithoutData, tag.Name));
            }

            return await ApplyInnerLogicAsync(tag, context, tagReader, field, callback, cancellationToken);
        }

        protected DataTreeComponent GetOrAddModelElementInTryCatch(DataTreeComponent? dataModel, string dataBind)
        {
            try
            {
                // Adds the path to the basic model's tree first so the model records it; the
                // result is ignored and the component comes from CreateAndFind.
                dataModel?.GetOrAddComponentIgnoreMethods(RequisitesManager, dataBind);

                return DataTreeComponent.CreateAndFind(RequisitesManager, dataBind);
            }
            catch (Exception exp) when (exp is InvalidOperationException || exp is ArgumentNullException)
            {
                // Only these two exception types become template errors; any other exception
                // propagates unchanged.
                throw new TemplateStructureException(string.Format(Errors.ExceptionDuringDataPathParsing, dataBind), exp);
            }
        }
    }
}
