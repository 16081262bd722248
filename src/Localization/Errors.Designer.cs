namespace Briraria.Platform.PrintService.Localization {
    /// <summary>
    ///   Класс ресурса со строгой типизацией для поиска локализованных строк и т.д.
    /// </summary>
    // Этот класс создан автоматически классом StronglyTypedResourceBuilder
    // с помощью такого средства, как ResGen или Visual Studio.
    // Чтобы добавить или удалить член, измените файл .ResX и снова запустите ResGen
    // с параметром /str или перестройте свой проект VS.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Build.Tasks.StronglyTypedResourceBuilder", "15.1.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public class Errors {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        internal Errors() {
        }
        
        /// <summary>
        ///   Возвращает кэшированный экземпляр ResourceManager, используемый этим классом.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager(typeof(Errors));
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Перезаписывает свойство CurrentUICulture текущего потока для всех
        ///   обращений к ресурсу с помощью этого класса ресурса со строгой типизацией.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        public static string HasNoMatchConverter {
            get {
                return ResourceManager.GetString("HasNoMatchConverter", resourceCulture);
            }
        }
        
        public static string ServiceStartFailure {
            get {
                return ResourceManager.GetString("ServiceStartFailure", resourceCulture);
            }
        }
        
        public static string IncompatibleTagAttributes {
            get {
                return ResourceManager.GetString("IncompatibleTagAttributes", resourceCulture);
            }
        }
        
        public static string DataBindBeforeDataModel {
            get {
                return ResourceManager.GetString("DataBindBeforeDataModel", resourceCulture);
            }
        }
        
        public static string UnknownDataModel {
            get {
                return ResourceManager.GetString("UnknownDataModel", resourceCulture);
            }
        }
        
        public static string NotSupportedEnumValue {
            get {
                return ResourceManager.GetString("NotSupportedEnumValue", resourceCulture);
            }
        }
        
        public static string AttributeRequiresValue {
            get {
                return ResourceManager.GetString("AttributeRequiresValue", resourceCulture);
            }
        }
        
        public static string InvalidTemplateEnd {
            get {
                return ResourceManager.GetString("InvalidTemplateEnd", resourceCulture);
            }
        }
        
        public static string InnerTagsProhibited {
            get {
                return ResourceManager.GetString("InnerTagsProhibited", resourceCulture);
            }
        }
        
        public static string ExceptionDuringTagBuilding {
            get {
                return ResourceManager.GetString("ExceptionDuringTagBuilding", resourceCulture);
            }
        }
        
        public static string ExceptionDuringTagParsing {
            get {
                return ResourceManager.GetString("ExceptionDuringTagParsing", resourceCulture);
            }
        }
        
        public static string TagMustBeNestedInTag {
            get {
                return ResourceManager.GetString("TagMustBeNestedInTag", resourceCulture);
            }
        }
        
        public static string TagCantBeNested {
            get {
                return ResourceManager.GetString("TagCantBeNested", resourceCulture);
            }
        }
        
        public static string ClosingTagWithoutOpening {
            get {
                return ResourceManager.GetString("ClosingTagWithoutOpening", resourceCulture);
            }
        }
        
        public static string DataTreeRootCantHaveParent {
            get {
                return ResourceManager.GetString("DataTreeRootCantHaveParent", resourceCulture);
            }
        }
        
        public static string DataTreeNotRootCantBeWithoutParent {
            get {
                return ResourceManager.GetString("DataTreeNotRootCantBeWithoutParent", resourceCulture);
            }
        }
        
        public static string DataTreeComponentCantBeHisOwnParent {
            get {
                return ResourceManager.GetString("DataTreeComponentCantBeHisOwnParent", resourceCulture);
            }
        }
        
        public static string AssignmentParentToDataTreeRootProhibited {
            get {
                return ResourceManager.GetString("AssignmentParentToDataTreeRootProhibited", resourceCulture);
            }
        }
        
        public static string ExceptionDuringDataPathParsing {
            get {
                return ResourceManager.GetString("ExceptionDuringDataPathParsing", resourceCulture);
            }
        }
        
        public static string DataTreeTooDeep {
            get {
                return ResourceManager.GetString("DataTreeTooDeep", resourceCulture);
            }
        }
        
        public static string DataTreeComponentFromDataPath {
            get {
                return ResourceManager.GetString("DataTreeComponentFromDataPath", resourceCulture);
            }
        }
        
        public static string IncludingPathWithDifferentRootProhibited {
            get {
                return ResourceManager.GetString("IncludingPathWithDifferentRootProhibited", resourceCulture);
            }
        }
        
        public static string TagOpeningUnexpected {
            get {
                return ResourceManager.GetString("TagOpeningUnexpected", resourceCulture);
            }
        }
        
        public static string TagNotClosed {
            get {
                return ResourceManager.GetString("TagNotClosed", resourceCulture);
            }
        }
        
        public static string TagMustHaveName {
            get {
                return ResourceManager.GetString("TagMustHaveName", resourceCulture);
            }
        }
        
        public static string TagStructureAfterNameUnexpected {
            get {
                return ResourceManager.GetString("TagStructureAfterNameUnexpected", resourceCulture);
            }
        }
        
        public static string TagAttributesHaveNotKey {
            get {
                return ResourceManager.GetString("TagAttributesHaveNotKey", resourceCulture);
            }
        }
        
        public static string OnePrintEnginePerTemplateExtension {
            get {
                return ResourceManager.GetString("OnePrintEnginePerTemplateExtension", resourceCulture);
            }
        }
        
        public static string HasNoMatchPrintEngine {
            get {
                return ResourceManager.GetString("HasNoMatchPrintEngine", resourceCulture);
            }
        }
        
        public static string PrintEngineNotSupportPrintKind {
            get {
                return ResourceManager.GetString("PrintEngineNotSupportPrintKind", resourceCulture);
            }
        }
        
        public static string ExceptionDuringTemplateCompilation {
            get {
                return ResourceManager.GetString("ExceptionDuringTemplateCompilation", resourceCulture);
            }
        }
        
        public static string EntitiesNotFoundByFilter {
            get {
                return ResourceManager.GetString("EntitiesNotFoundByFilter", resourceCulture);
            }
        }
        
        public static string DataContextDbSetForModelNotFound {
            get {
                return ResourceManager.GetString("DataContextDbSetForModelNotFound", resourceCulture);
            }
        }
        
        public static string DataContextDbSetForModelIsNotQueryable {
            get {
                return ResourceManager.GetString("DataContextDbSetForModelIsNotQueryable", resourceCulture);
            }
        }
        
        public static string PageFormatMustBeSpecified {
            get {
                return ResourceManager.GetString("PageFormatMustBeSpecified", resourceCulture);
            }
        }
        
        public static string PageFormatCustomRequiresWidthAndHeight {
            get {
                return ResourceManager.GetString("PageFormatCustomRequiresWidthAndHeight", resourceCulture);
            }
        }
        
        public static string PageDimensionsMismatch {
            get {
                return ResourceManager.GetString("PageDimensionsMismatch", resourceCulture);
            }
        }
        
        public static string PageSizeForFormatNotSpecified {
            get {
                return ResourceManager.GetString("PageSizeForFormatNotSpecified", resourceCulture);
            }
        }
        
        public static string PageFormatForSizeNotSpecified {
            get {
                return ResourceManager.GetString("PageFormatForSizeNotSpecified", resourceCulture);
            }
        }
        
        public static string PrintFormHasNoContent {
            get {
                return ResourceManager.GetString("PrintFormHasNoContent", resourceCulture);
            }
        }
        
        public static string WrongPrintFormExtension {
            get {
                return ResourceManager.GetString("WrongPrintFormExtension", resourceCulture);
            }
        }
        
        public static string WrongConvertToExtension {
            get {
                return ResourceManager.GetString("WrongConvertToExtension", resourceCulture);
            }
        }
        
        public static string TemplateNotFound {
            get {
                return ResourceManager.GetString("TemplateNotFound", resourceCulture);
            }
        }
        
        public static string TemplateContentsMissing {
            get {
                return ResourceManager.GetString("TemplateContentsMissing", resourceCulture);
            }
        }
        
        public static string UnauthenticatedAccess {
            get {
                return ResourceManager.GetString("UnauthenticatedAccess", resourceCulture);
            }
        }
        
        public static string OneQuerySelectorPerModelsFilter {
            get {
                return ResourceManager.GetString("OneQuerySelectorPerModelsFilter", resourceCulture);
            }
        }
        
        public static string HasNoMatchQuerySelector {
            get {
                return ResourceManager.GetString("HasNoMatchQuerySelector", resourceCulture);
            }
        }
        
        public static string MismatchModelFilterType {
            get {
                return ResourceManager.GetString("MismatchModelFilterType", resourceCulture);
            }
        }
        
        public static string JsonConverterCantSerialize {
            get {
                return ResourceManager.GetString("JsonConverterCantSerialize", resourceCulture);
            }
        }
        
        public static string JsonConverterCantDeserialize {
            get {
                return ResourceManager.GetString("JsonConverterCantDeserialize", resourceCulture);
            }
        }
        
        public static string JsonConverterDeserializationError {
            get {
                return ResourceManager.GetString("JsonConverterDeserializationError", resourceCulture);
            }
        }
        
        public static string TagParserWithTooMuchLinksOfType {
            get {
                return ResourceManager.GetString("TagParserWithTooMuchLinksOfType", resourceCulture);
            }
        }
        
        public static string TagParserWithTooMuchLinks {
            get {
                return ResourceManager.GetString("TagParserWithTooMuchLinks", resourceCulture);
            }
        }
        
        public static string TagParserCycled {
            get {
                return ResourceManager.GetString("TagParserCycled", resourceCulture);
            }
        }
        
        public static string TagParserLinkIsRequiredButNotSet {
            get {
                return ResourceManager.GetString("TagParserLinkIsRequiredButNotSet", resourceCulture);
            }
        }
        
        public static string TagParserMissingRequiredLink {
            get {
                return ResourceManager.GetString("TagParserMissingRequiredLink", resourceCulture);
            }
        }
        
        public static string TagParserLinksOnHimself {
            get {
                return ResourceManager.GetString("TagParserLinksOnHimself", resourceCulture);
            }
        }
        
        public static string AttributeParserCantParseAttributesOfTag {
            get {
                return ResourceManager.GetString("AttributeParserCantParseAttributesOfTag", resourceCulture);
            }
        }
        
        public static string ElementCantBePlacedInBlock {
            get {
                return ResourceManager.GetString("ElementCantBePlacedInBlock", resourceCulture);
            }
        }
        
        public static string DataBindWithoutModelProperty {
            get {
                return ResourceManager.GetString("DataBindWithoutModelProperty", resourceCulture);
            }
        }
        
        public static string TagWithoutExpectedAttributes {
            get {
                return ResourceManager.GetString("TagWithoutExpectedAttributes", resourceCulture);
            }
        }
        
        public static string TagParserCantParseTag {
            get {
                return ResourceManager.GetString("TagParserCantParseTag", resourceCulture);
            }
        }
        
        public static string MoreThanOneParserWithOutputPositionOnInjection {
            get {
                return ResourceManager.GetString("MoreThanOneParserWithOutputPositionOnInjection", resourceCulture);
            }
        }
        
        public static string TagCantCallMoreThanOneMainModel {
            get {
                return ResourceManager.GetString("TagCantCallMoreThanOneMainModel", resourceCulture);
            }
        }
        
        public static string ClosingTagMustntHaveAttributes {
            get {
                return ResourceManager.GetString("ClosingTagMustntHaveAttributes", resourceCulture);
            }
        }
        
        public static string TemplateMissesRequiredTags {
            get {
                return ResourceManager.GetString("TemplateMissesRequiredTags", resourceCulture);
            }
        }
        
        public static string MarginSettingsFormatWrong {
            get {
                return ResourceManager.GetString("MarginSettingsFormatWrong", resourceCulture);
            }
        }
        
        public static string HasDuplicateConvertersId {
            get {
                return ResourceManager.GetString("HasDuplicateConvertersId", resourceCulture);
            }
        }
        
        public static string MissingTargetConverterInContext {
            get {
                return ResourceManager.GetString("MissingTargetConverterInContext", resourceCulture);
            }
        }
        
        public static string DividerNeedToBeInsideIterator {
            get {
                return ResourceManager.GetString("DividerNeedToBeInsideIterator", resourceCulture);
            }
        }
        
        public static string MissingModelName {
            get {
                return ResourceManager.GetString("MissingModelName", resourceCulture);
            }
        }
        
        public static string UnexpectedAttributeValue {
            get {
                return ResourceManager.GetString("UnexpectedAttributeValue", resourceCulture);
            }
        }
        
        public static string UnexpectedTagAttributes {
            get {
                return ResourceManager.GetString("UnexpectedTagAttributes", resourceCulture);
            }
        }
        
        public static string MissingRequiredTagAttributes {
            get {
                return ResourceManager.GetString("MissingRequiredTagAttributes", resourceCulture);
            }
        }
        
        public static string DataBindMustHavePropertyType {
            get {
                return ResourceManager.GetString("DataBindMustHavePropertyType", resourceCulture);
            }
        }
        
        public static string PrintBoxContentNullOrEmpty {
            get {
                return ResourceManager.GetString("PrintBoxContentNullOrEmpty", resourceCulture);
            }
        }
        
        public static string CantDrawImageParameterNull {
            get {
                return ResourceManager.GetString("CantDrawImageParameterNull", resourceCulture);
            }
        }
        
        public static string PartialBoxWithRoundedBordersNotSupported {
            get {
                return ResourceManager.GetString("PartialBoxWithRoundedBordersNotSupported", resourceCulture);
            }
        }
        
        public static string FormattersNotFound {
            get {
                return ResourceManager.GetString("FormattersNotFound", resourceCulture);
            }
        }
        
        public static string DeserializationOfPropertyTypeNotSupported {
            get {
                return ResourceManager.GetString("DeserializationOfPropertyTypeNotSupported", resourceCulture);
            }
        }
        
        public static string ExpressionToCsConversionWithoutValue {
            get {
                return ResourceManager.GetString("ExpressionToCsConversionWithoutValue", resourceCulture);
            }
        }
        
        public static string ExpressionMustComposeFromOneOperand {
            get {
                return ResourceManager.GetString("ExpressionMustComposeFromOneOperand", resourceCulture);
            }
        }
        
        public static string ExpressionMustComposeFromTwoOperands {
            get {
                return ResourceManager.GetString("ExpressionMustComposeFromTwoOperands", resourceCulture);
            }
        }
        
        public static string ExpressionMustComposeFromTwoOrMoreOperands {
            get {
                return ResourceManager.GetString("ExpressionMustComposeFromTwoOrMoreOperands", resourceCulture);
            }
        }
        
        public static string ExpressionValueCannotBeNull {
            get {
                return ResourceManager.GetString("ExpressionValueCannotBeNull", resourceCulture);
            }
        }
        
        public static string ExpressionOperandTypeInconsistent {
            get {
                return ResourceManager.GetString("ExpressionOperandTypeInconsistent", resourceCulture);
            }
        }
        
        public static string ExpressionOperandMustBeArray {
            get {
                return ResourceManager.GetString("ExpressionOperandMustBeArray", resourceCulture);
            }
        }
        
        public static string ExpressionOperandMustNotBeArray {
            get {
                return ResourceManager.GetString("ExpressionOperandMustNotBeArray", resourceCulture);
            }
        }
        
        public static string OperandMustBeArray {
            get {
                return ResourceManager.GetString("OperandMustBeArray", resourceCulture);
            }
        }
        
        public static string OperandMustNotBeArray {
            get {
                return ResourceManager.GetString("OperandMustNotBeArray", resourceCulture);
            }
        }
        
        public static string ExpressionOperandsMustBeComparable {
            get {
                return ResourceManager.GetString("ExpressionOperandsMustBeComparable", resourceCulture);
            }
        }
        
        public static string TypeNotSupportOperator {
            get {
                return ResourceManager.GetString("TypeNotSupportOperator", resourceCulture);
            }
        }
        
        public static string ComparisonOfTypesNotSupported {
            get {
                return ResourceManager.GetString("ComparisonOfTypesNotSupported", resourceCulture);
            }
        }
        
        public static string AndOrExpressionOperandsMustBeBool {
            get {
                return ResourceManager.GetString("AndOrExpressionOperandsMustBeBool", resourceCulture);
            }
        }
        
        public static string ExpressionTreeCycled {
            get {
                return ResourceManager.GetString("ExpressionTreeCycled", resourceCulture);
            }
        }
        
        public static string ExpressionWithIdNotFound {
            get {
                return ResourceManager.GetString("ExpressionWithIdNotFound", resourceCulture);
            }
        }
        
        public static string ConditionBlockWithoutExpression {
            get {
                return ResourceManager.GetString("ConditionBlockWithoutExpression", resourceCulture);
            }
        }
        
        public static string CantPrintMissedVars {
            get {
                return ResourceManager.GetString("CantPrintMissedVars", resourceCulture);
            }
        }
        
        public static string EntitiesNotFound {
            get {
                return ResourceManager.GetString("EntitiesNotFound", resourceCulture);
            }
        }
        
        public static string AcessDenied {
            get {
                return ResourceManager.GetString("AcessDenied", resourceCulture);
            }
        }
        
        public static string JsonStartNotFoundOrReadEndedUnexpectedly {
            get {
                return ResourceManager.GetString("JsonStartNotFoundOrReadEndedUnexpectedly", resourceCulture);
            }
        }
        
        public static string JsonEndNotFoundOrReadEndedUnexpectedly {
            get {
                return ResourceManager.GetString("JsonEndNotFoundOrReadEndedUnexpectedly", resourceCulture);
            }
        }
        
        public static string JsonEndedUnexpectedlyExpectedProperty {
            get {
                return ResourceManager.GetString("JsonEndedUnexpectedlyExpectedProperty", resourceCulture);
            }
        }
        
        public static string JsonPropertyUnexpectedValue {
            get {
                return ResourceManager.GetString("JsonPropertyUnexpectedValue", resourceCulture);
            }
        }
        
        public static string JsonTokenTypeUnexpected {
            get {
                return ResourceManager.GetString("JsonTokenTypeUnexpected", resourceCulture);
            }
        }
        
        public static string JsonPropertyUnexpected {
            get {
                return ResourceManager.GetString("JsonPropertyUnexpected", resourceCulture);
            }
        }
        
        public static string JsonMissingProperty {
            get {
                return ResourceManager.GetString("JsonMissingProperty", resourceCulture);
            }
        }
        
        public static string ClassMissingConstructor {
            get {
                return ResourceManager.GetString("ClassMissingConstructor", resourceCulture);
            }
        }
        
        public static string IntPtrNotSupported {
            get {
                return ResourceManager.GetString("IntPtrNotSupported", resourceCulture);
            }
        }
        
        public static string DuplicatedFieldProcessorInvokationKeys {
            get {
                return ResourceManager.GetString("DuplicatedFieldProcessorInvokationKeys", resourceCulture);
            }
        }
        
        public static string UnknownFieldProcessorKey {
            get {
                return ResourceManager.GetString("UnknownFieldProcessorKey", resourceCulture);
            }
        }
        
        public static string UnknownFieldModifier {
            get {
                return ResourceManager.GetString("UnknownFieldModifier", resourceCulture);
            }
        }
        
        public static string UnknownFieldMethod {
            get {
                return ResourceManager.GetString("UnknownFieldMethod", resourceCulture);
            }
        }
        
        public static string DataTreeStartsWithMethod {
            get {
                return ResourceManager.GetString("DataTreeStartsWithMethod", resourceCulture);
            }
        }
        
        public static string DataTreeRootCantBeVirtual {
            get {
                return ResourceManager.GetString("DataTreeRootCantBeVirtual", resourceCulture);
            }
        }
        
        public static string DataTreeRootCantHandleMethods {
            get {
                return ResourceManager.GetString("DataTreeRootCantHandleMethods", resourceCulture);
            }
        }
        
        public static string DataTreeOnlyFromMethods {
            get {
                return ResourceManager.GetString("DataTreeOnlyFromMethods", resourceCulture);
            }
        }
        
        public static string DuplicatedFieldFormatterKeys {
            get {
                return ResourceManager.GetString("DuplicatedFieldFormatterKeys", resourceCulture);
            }
        }
        
        public static string DuplicatedMethodProcessorPartKeys {
            get {
                return ResourceManager.GetString("DuplicatedMethodProcessorPartKeys", resourceCulture);
            }
        }
        
        public static string HasNoBindingData {
            get {
                return ResourceManager.GetString("HasNoBindingData", resourceCulture);
            }
        }
        
        public static string ModelPropertyReferencesUnknownModel {
            get {
                return ResourceManager.GetString("ModelPropertyReferencesUnknownModel", resourceCulture);
            }
        }
        
        public static string VirtualModelSourceNotFound {
            get {
                return ResourceManager.GetString("VirtualModelSourceNotFound", resourceCulture);
            }
        }
        
        public static string VirtualModelDerivedPropertyTypeDiffers {
            get {
                return ResourceManager.GetString("VirtualModelDerivedPropertyTypeDiffers", resourceCulture);
            }
        }
        
        public static string ModelBindingDataNotFound {
            get {
                return ResourceManager.GetString("ModelBindingDataNotFound", resourceCulture);
            }
        }
        
        public static string BindTypeNotSupported {
            get {
                return ResourceManager.GetString("BindTypeNotSupported", resourceCulture);
            }
        }
        
        public static string UnknownModelProperty {
            get {
                return ResourceManager.GetString("UnknownModelProperty", resourceCulture);
            }
        }
        
        public static string ModelPropertyTypeOverridingProhibited {
            get {
                return ResourceManager.GetString("ModelPropertyTypeOverridingProhibited", resourceCulture);
            }
        }
        
        public static string ModelPrimaryKeyTypeIsUndefined {
            get {
                return ResourceManager.GetString("ModelPrimaryKeyTypeIsUndefined", resourceCulture);
            }
        }
        
        public static string DuplicatedBindingDataCustomizations {
            get {
                return ResourceManager.GetString("DuplicatedBindingDataCustomizations", resourceCulture);
            }
        }
        
        public static string VariableTypeCantBeNull {
            get {
                return ResourceManager.GetString("VariableTypeCantBeNull", resourceCulture);
            }
        }
        
        public static string DataBindWithoutData {
            get {
                return ResourceManager.GetString("DataBindWithoutData", resourceCulture);
            }
        }
        
        public static string DuplicatedFieldPointerInitializers {
            get {
                return ResourceManager.GetString("DuplicatedFieldPointerInitializers", resourceCulture);
            }
        }
        
        public static string HasNoInitializerToFieldPointer {
            get {
                return ResourceManager.GetString("HasNoInitializerToFieldPointer", resourceCulture);
            }
        }
        
        public static string VariableWithNameNotFound {
            get {
                return ResourceManager.GetString("VariableWithNameNotFound", resourceCulture);
            }
        }
        
        public static string CounterStartValuePrevIteratorNotFound {
            get {
                return ResourceManager.GetString("CounterStartValuePrevIteratorNotFound", resourceCulture);
            }
        }
        
        public static string CalculatableStyleTemplateHasNoValidValue {
            get {
                return ResourceManager.GetString("CalculatableStyleTemplateHasNoValidValue", resourceCulture);
            }
        }
        
        public static string CalculatableStyleHasNoValues {
            get {
                return ResourceManager.GetString("CalculatableStyleHasNoValues", resourceCulture);
            }
        }
        
        public static string DuplicatedCalculatableStyle {
            get {
                return ResourceManager.GetString("DuplicatedCalculatableStyle", resourceCulture);
            }
        }
        
        public static string DuplicatedCalculatableStyleValue {
            get {
                return ResourceManager.GetString("DuplicatedCalculatableStyleValue", resourceCulture);
            }
        }
        
        public static string CalculatableStyleValueNotFound {
            get {
                return ResourceManager.GetString("CalculatableStyleValueNotFound", resourceCulture);
            }
        }
        
        public static string VariableNameDuplicated {
            get {
                return ResourceManager.GetString("VariableNameDuplicated", resourceCulture);
            }
        }
        
        public static string CantFindTagPair {
            get {
                return ResourceManager.GetString("CantFindTagPair", resourceCulture);
            }
        }
        
        public static string TagWithoutParentCanBeOnlyRoot {
            get {
                return ResourceManager.GetString("TagWithoutParentCanBeOnlyRoot", resourceCulture);
            }
        }
        
        public static string NestedTagCantOpenRootBlock {
            get {
                return ResourceManager.GetString("NestedTagCantOpenRootBlock", resourceCulture);
            }
        }
        
        public static string BlockOfTypeAlreadyExists {
            get {
                return ResourceManager.GetString("BlockOfTypeAlreadyExists", resourceCulture);
            }
        }
        
        public static string BlockMustBeNestedInRoot {
            get {
                return ResourceManager.GetString("BlockMustBeNestedInRoot", resourceCulture);
            }
        }
        
        public static string AbsoluteMustBeNestedInBody {
            get {
                return ResourceManager.GetString("AbsoluteMustBeNestedInBody", resourceCulture);
            }
        }
        
        public static string DocumentScopeStructureInitializationError {
            get {
                return ResourceManager.GetString("DocumentScopeStructureInitializationError", resourceCulture);
            }
        }
        
        public static string DocumentScopeStructureOnlyOneRootPerTree {
            get {
                return ResourceManager.GetString("DocumentScopeStructureOnlyOneRootPerTree", resourceCulture);
            }
        }
        
        public static string ClosingTagNameDontMatch {
            get {
                return ResourceManager.GetString("ClosingTagNameDontMatch", resourceCulture);
            }
        }
        
        public static string ClosingTagBlockDontMatch {
            get {
                return ResourceManager.GetString("ClosingTagBlockDontMatch", resourceCulture);
            }
        }
        
        public static string UnhandledRenderException {
            get {
                return ResourceManager.GetString("UnhandledRenderException", resourceCulture);
            }
        }
        
        public static string CantFindRootInstanceOfPath {
            get {
                return ResourceManager.GetString("CantFindRootInstanceOfPath", resourceCulture);
            }
        }
        
        public static string CantHandleNonSchemeEntity {
            get {
                return ResourceManager.GetString("CantHandleNonSchemeEntity", resourceCulture);
            }
        }
        
        public static string CalculatableStyleValueWrongType {
            get {
                return ResourceManager.GetString("CalculatableStyleValueWrongType", resourceCulture);
            }
        }
        
        public static string CalculatableStyleSwitchCantHasOnlyDefaultCase {
            get {
                return ResourceManager.GetString("CalculatableStyleSwitchCantHasOnlyDefaultCase", resourceCulture);
            }
        }
        
        public static string PrintDaemonFileStorageNotConfigured {
            get {
                return ResourceManager.GetString("PrintDaemonFileStorageNotConfigured", resourceCulture);
            }
        }
        
        public static string PrintDaemonPoolNotConfigured {
            get {
                return ResourceManager.GetString("PrintDaemonPoolNotConfigured", resourceCulture);
            }
        }
        
        public static string PrintDaemonPoolInvalidTaskTimeout {
            get {
                return ResourceManager.GetString("PrintDaemonPoolInvalidTaskTimeout", resourceCulture);
            }
        }
        
        public static string PrintDaemonPoolInvalidQueueWaitingTimeout {
            get {
                return ResourceManager.GetString("PrintDaemonPoolInvalidQueueWaitingTimeout", resourceCulture);
            }
        }
        
        public static string PrintDaemonPoolInvalidPoolSize {
            get {
                return ResourceManager.GetString("PrintDaemonPoolInvalidPoolSize", resourceCulture);
            }
        }
        
        public static string PrintDaemonPoolLimitConfigurationWrong {
            get {
                return ResourceManager.GetString("PrintDaemonPoolLimitConfigurationWrong", resourceCulture);
            }
        }
        
        public static string PrintDaemonPoolSizeTooLarge {
            get {
                return ResourceManager.GetString("PrintDaemonPoolSizeTooLarge", resourceCulture);
            }
        }
        
        public static string PrintJobNotFound {
            get {
                return ResourceManager.GetString("PrintJobNotFound", resourceCulture);
            }
        }
        
        public static string NoAvailableAppHost {
            get {
                return ResourceManager.GetString("NoAvailableAppHost", resourceCulture);
            }
        }
        
        public static string LocalHostHasNoPrintDaemon {
            get {
                return ResourceManager.GetString("LocalHostHasNoPrintDaemon", resourceCulture);
            }
        }
        
        public static string PrintJobExecutionDaemonIterationError {
            get {
                return ResourceManager.GetString("PrintJobExecutionDaemonIterationError", resourceCulture);
            }
        }
        
        public static string PrintJobCreationStateError {
            get {
                return ResourceManager.GetString("PrintJobCreationStateError", resourceCulture);
            }
        }
        
        public static string PrintJobFileStoragePathInvalid {
            get {
                return ResourceManager.GetString("PrintJobFileStoragePathInvalid", resourceCulture);
            }
        }
        
        public static string TargetDbAdapterDbNotConfigured {
            get {
                return ResourceManager.GetString("TargetDbAdapterDbNotConfigured", resourceCulture);
            }
        }
        
        public static string TargetDbAdapterModelNotConfigured {
            get {
                return ResourceManager.GetString("TargetDbAdapterModelNotConfigured", resourceCulture);
            }
        }
        
        public static string PrintJobTimeouted {
            get {
                return ResourceManager.GetString("PrintJobTimeouted", resourceCulture);
            }
        }
        
        public static string PrintJobTimeoutMustBeMoreThan {
            get {
                return ResourceManager.GetString("PrintJobTimeoutMustBeMoreThan", resourceCulture);
            }
        }
        
        public static string PrintJobTimeoutMustBeLessThanLifespan {
            get {
                return ResourceManager.GetString("PrintJobTimeoutMustBeLessThanLifespan", resourceCulture);
            }
        }
        
        public static string CantSwitchJobInThisStateToThat {
            get {
                return ResourceManager.GetString("CantSwitchJobInThisStateToThat", resourceCulture);
            }
        }
        
        public static string PrintJobCannotFindDaemonConfigProfile {
            get {
                return ResourceManager.GetString("PrintJobCannotFindDaemonConfigProfile", resourceCulture);
            }
        }
        
        public static string JobRepositoryHasSameIdJob {
            get {
                return ResourceManager.GetString("JobRepositoryHasSameIdJob", resourceCulture);
            }
        }
        
        public static string JobRepositoryJobLifespanTooShort {
            get {
                return ResourceManager.GetString("JobRepositoryJobLifespanTooShort", resourceCulture);
            }
        }
        
        public static string PrintHostCfgNotFound {
            get {
                return ResourceManager.GetString("PrintHostCfgNotFound", resourceCulture);
            }
        }
        
        public static string PluginIdDuplicated {
            get {
                return ResourceManager.GetString("PluginIdDuplicated", resourceCulture);
            }
        }
        
        public static string DataBindIteratorAmountTargetRequired {
            get {
                return ResourceManager.GetString("DataBindIteratorAmountTargetRequired", resourceCulture);
            }
        }
        
        public static string DataBindIteratorAmountTargetNotFound {
            get {
                return ResourceManager.GetString("DataBindIteratorAmountTargetNotFound", resourceCulture);
            }
        }
        
        public static string DataBindIteratorAmountTargetIsNotIterator {
            get {
                return ResourceManager.GetString("DataBindIteratorAmountTargetIsNotIterator", resourceCulture);
            }
        }
        
        public static string DataBindIteratorAmountPrevIsNotFound {
            get {
                return ResourceManager.GetString("DataBindIteratorAmountPrevIsNotFound", resourceCulture);
            }
        }
        
        public static string DataBindIteratorAmountRootIsNotFound {
            get {
                return ResourceManager.GetString("DataBindIteratorAmountRootIsNotFound", resourceCulture);
            }
        }
        
        public static string SupposedCycle {
            get {
                return ResourceManager.GetString("SupposedCycle", resourceCulture);
            }
        }
        
        public static string ModelForModelPartNotFound {
            get {
                return ResourceManager.GetString("ModelForModelPartNotFound", resourceCulture);
            }
        }
        
        public static string IncorrectModelPartTypeForModel {
            get {
                return ResourceManager.GetString("IncorrectModelPartTypeForModel", resourceCulture);
            }
        }
        
        public static string IncorrectModelPartType {
            get {
                return ResourceManager.GetString("IncorrectModelPartType", resourceCulture);
            }
        }
        
        public static string BackgroundControllerSessionIdMismatch {
            get {
                return ResourceManager.GetString("BackgroundControllerSessionIdMismatch", resourceCulture);
            }
        }
        
        public static string IdCollectionFilterCanBuildQueryOnlyOnOneKeyEntity {
            get {
                return ResourceManager.GetString("IdCollectionFilterCanBuildQueryOnlyOnOneKeyEntity", resourceCulture);
            }
        }
        
        public static string NonMandatoryDataLoaderWithoutId {
            get {
                return ResourceManager.GetString("NonMandatoryDataLoaderWithoutId", resourceCulture);
            }
        }
        
        public static string DuplicatedNonMandatoryDataLoaderIds {
            get {
                return ResourceManager.GetString("DuplicatedNonMandatoryDataLoaderIds", resourceCulture);
            }
        }
        
        public static string DataLoaderWithIdsNotFound {
            get {
                return ResourceManager.GetString("DataLoaderWithIdsNotFound", resourceCulture);
            }
        }
        
        public static string RequisitePropertyTypeInconsistent {
            get {
                return ResourceManager.GetString("RequisitePropertyTypeInconsistent", resourceCulture);
            }
        }
        
        public static string MissingRequisiteExpressionInitialization {
            get {
                return ResourceManager.GetString("MissingRequisiteExpressionInitialization", resourceCulture);
            }
        }
        
        public static string RequisiteVariableBindWithoutPathString {
            get {
                return ResourceManager.GetString("RequisiteVariableBindWithoutPathString", resourceCulture);
            }
        }
        
        public static string RequisiteExpressionBindWithoutPathString {
            get {
                return ResourceManager.GetString("RequisiteExpressionBindWithoutPathString", resourceCulture);
            }
        }
        
        public static string RequiredVirtualModelPropertyIsEmpty {
            get {
                return ResourceManager.GetString("RequiredVirtualModelPropertyIsEmpty", resourceCulture);
            }
        }
        
        public static string ObjectIdInPropertyIsEmptyForObjectOrEnum {
            get {
                return ResourceManager.GetString("ObjectIdInPropertyIsEmptyForObjectOrEnum", resourceCulture);
            }
        }
        
        public static string NotVirtualPropertyInVirtualModel {
            get {
                return ResourceManager.GetString("NotVirtualPropertyInVirtualModel", resourceCulture);
            }
        }
        
        public static string DuplicateRequisiteModel {
            get {
                return ResourceManager.GetString("DuplicateRequisiteModel", resourceCulture);
            }
        }
        
        public static string NotSupportedPrintBody {
            get {
                return ResourceManager.GetString("NotSupportedPrintBody", resourceCulture);
            }
        }
        
        public static string GuidEmptyServicesIdentifiers {
            get {
                return ResourceManager.GetString("GuidEmptyServicesIdentifiers", resourceCulture);
            }
        }
        
        public static string CannotFindInstalledFont {
            get {
                return ResourceManager.GetString("CannotFindInstalledFont", resourceCulture);
            }
        }
        
        public static string FontEmbeddingException {
            get {
                return ResourceManager.GetString("FontEmbeddingException", resourceCulture);
            }
        }
        
        public static string NumerationParametersInvalid {
            get {
                return ResourceManager.GetString("NumerationParametersInvalid", resourceCulture);
            }
        }
        
        public static string NumerationParameterInvalidStartValue {
            get {
                return ResourceManager.GetString("NumerationParameterInvalidStartValue", resourceCulture);
            }
        }
        
        public static string NumerationParameterInvalidStartPage {
            get {
                return ResourceManager.GetString("NumerationParameterInvalidStartPage", resourceCulture);
            }
        }
        
        public static string RequisiteNeedToBeInsideIterator {
            get {
                return ResourceManager.GetString("RequisiteNeedToBeInsideIterator", resourceCulture);
            }
        }
        
        public static string PdfAConversionError {
            get {
                return ResourceManager.GetString("PdfAConversionError", resourceCulture);
            }
        }
        
        public static string CantPrintObjectTypes {
            get {
                return ResourceManager.GetString("CantPrintObjectTypes", resourceCulture);
            }
        }
        
        public static string RazorEngineTemplateNotInitialized {
            get {
                return ResourceManager.GetString("RazorEngineTemplateNotInitialized", resourceCulture);
            }
        }
        
        public static string CantApplyOrderBy {
            get {
                return ResourceManager.GetString("CantApplyOrderBy", resourceCulture);
            }
        }
        
        public static string DuplicateOrderProp {
            get {
                return ResourceManager.GetString("DuplicateOrderProp", resourceCulture);
            }
        }
        
        public static string CantApplyOrderByAtArrayProp {
            get {
                return ResourceManager.GetString("CantApplyOrderByAtArrayProp", resourceCulture);
            }
        }
        
        public static string CantApplyOrderByAtProp {
            get {
                return ResourceManager.GetString("CantApplyOrderByAtProp", resourceCulture);
            }
        }
        
        public static string CantApplyOrderByAtNoRequisiteVariable {
            get {
                return ResourceManager.GetString("CantApplyOrderByAtNoRequisiteVariable", resourceCulture);
            }
        }
        
        public static string NotFilledOrderByOption {
            get {
                return ResourceManager.GetString("NotFilledOrderByOption", resourceCulture);
            }
        }
        
        public static string Converter_CantFindBreakPage {
            get {
                return ResourceManager.GetString("Converter_CantFindBreakPage", resourceCulture);
            }
        }
        
        public static string Converter_CantFindRunningTitleWithId {
            get {
                return ResourceManager.GetString("Converter_CantFindRunningTitleWithId", resourceCulture);
            }
        }
        
        public static string Converter_FailedToRemoveBreakPages {
            get {
                return ResourceManager.GetString("Converter_FailedToRemoveBreakPages", resourceCulture);
            }
        }
        
        public static string InvalidDictionaryValueType {
            get {
                return ResourceManager.GetString("InvalidDictionaryValueType", resourceCulture);
            }
        }
        
        public static string TableIteratorRequiresTableTag {
            get {
                return ResourceManager.GetString("TableIteratorRequiresTableTag", resourceCulture);
            }
        }
        
        public static string TableIteratorNestingProhibited {
            get {
                return ResourceManager.GetString("TableIteratorNestingProhibited", resourceCulture);
            }
        }
        
        public static string TableIteratorMissingParameter {
            get {
                return ResourceManager.GetString("TableIteratorMissingParameter", resourceCulture);
            }
        }
        
        public static string TableIteratorNotSupportedFieldPointer {
            get {
                return ResourceManager.GetString("TableIteratorNotSupportedFieldPointer", resourceCulture);
            }
        }
        
        public static string TableIteratorNotFound {
            get {
                return ResourceManager.GetString("TableIteratorNotFound", resourceCulture);
            }
        }
        
        public static string HeaderAlreadySet {
            get {
                return ResourceManager.GetString("HeaderAlreadySet", resourceCulture);
            }
        }
        
        public static string FooterAlreadySet {
            get {
                return ResourceManager.GetString("FooterAlreadySet", resourceCulture);
            }
        }
        
        public static string AbsolutePositionedElementAlreadySet {
            get {
                return ResourceManager.GetString("AbsolutePositionedElementAlreadySet", resourceCulture);
            }
        }
        
        public static string AbsoluteElement_HasNoStyle {
            get {
                return ResourceManager.GetString("AbsoluteElement_HasNoStyle", resourceCulture);
            }
        }
        
        public static string AbsoluteElement_PropNotSet {
            get {
                return ResourceManager.GetString("AbsoluteElement_PropNotSet", resourceCulture);
            }
        }
        
        public static string AbsoluteElement_CustomPageArg {
            get {
                return ResourceManager.GetString("AbsoluteElement_CustomPageArg", resourceCulture);
            }
        }
        
        public static string NotSupportedMeasurementUnit {
            get {
                return ResourceManager.GetString("NotSupportedMeasurementUnit", resourceCulture);
            }
        }
        
        public static string NoNumericPart {
            get {
                return ResourceManager.GetString("NoNumericPart", resourceCulture);
            }
        }
        
        public static string UnknownNumericFormat {
            get {
                return ResourceManager.GetString("UnknownNumericFormat", resourceCulture);
            }
        }
        
        public static string UnknownColorFormat {
            get {
                return ResourceManager.GetString("UnknownColorFormat", resourceCulture);
            }
        }
        
        public static string UnexpectedCssProperty {
            get {
                return ResourceManager.GetString("UnexpectedCssProperty", resourceCulture);
            }
        }
        
        public static string PaddingMax4Values {
            get {
                return ResourceManager.GetString("PaddingMax4Values", resourceCulture);
            }
        }
        
        public static string PaddingOnlyNumValues {
            get {
                return ResourceManager.GetString("PaddingOnlyNumValues", resourceCulture);
            }
        }
        
        public static string BorderMax3Values {
            get {
                return ResourceManager.GetString("BorderMax3Values", resourceCulture);
            }
        }
        
        public static string CalculatableStyleRequisiteNotSet {
            get {
                return ResourceManager.GetString("CalculatableStyleRequisiteNotSet", resourceCulture);
            }
        }
        
        public static string SupportedFontNotFound {
            get {
                return ResourceManager.GetString("SupportedFontNotFound", resourceCulture);
            }
        }
        
        public static string JsonPropertyNotFoundOrReadEndedUnexpectedly {
            get {
                return ResourceManager.GetString("JsonPropertyNotFoundOrReadEndedUnexpectedly", resourceCulture);
            }
        }
    }
}
