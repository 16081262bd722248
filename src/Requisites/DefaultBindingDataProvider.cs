/*
 * Builds the binding data for print requisites (models, their properties, enums and custom
 * formatters) from the database's HBM mapping, shaped by customizations. GetRequisitesAsync
 * collects customizations from the optional provider, rejects duplicates per model type and folds
 * in the ordered provider parts through AddModelParts. It then takes a cached common binding data
 * produced by GenerateBindingData and clones it. It merges the customization for the requested
 * model type and keeps only the models reachable from the root model and from static models, plus
 * the enums they reference. GenerateBindingData and its helpers fill and return customizer
 * instances in place rather than copies, so customization objects are changed by these calls.
 */
using Briraria.Platform.Metadata;
using Briraria.Platform.PrintService.Extensions;
using Briraria.Platform.PrintService.Localization;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Field.Formatter;
using Briraria.Platform.PrintService.Render.Data;
using Briraria.Platform.PrintService.Requisites.Models;
using Briraria.Platform.PrintService.Requisites.Models.Parts;
using Briraria.Platform.PrintService.Requisites.Utils;
using Briraria.Platform.Storage;
using LazyCache;
using Microsoft.Extensions.Options;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Briraria.Platform.PrintService.Requisites
{
    /// <summary>
    /// Customization objects passed in through the provider and parts are mutated during generation
    /// and merging, so the same objects returned twice by a provider carry earlier changes.
    /// </summary>
    public class DefaultBindingDataProvider : IBindingDataProvider
    {
        /// <summary>
        /// Used in two ways: as the label for a customization with a blank model type in the
        /// duplicate error, and as the suffix of the cache key below.
        /// </summary>
        private const string CommonCustomizedModelKey = "Common";
        /// <summary>
        /// The requested model type is appended to this prefix at lookup time, so each model type
        /// gets its own cached common binding data.
        /// </summary>
        private const string CommonDataCacheKey = nameof(DefaultBindingDataProvider) + "_BindingData_generated_" + CommonCustomizedModelKey;

        private readonly ITargetDbAdapter _dbAdapter;
        private readonly IDbContext _db;
        private readonly IAppCache _lazyCache;
        private readonly IHbmTypeTranslator _typeTranslator;
        /// <summary>
        /// Null when the formatter returns no descriptor list; the formatter merge in
        /// GetRequisitesAsync handles that case.
        /// </summary>
        private readonly IReadOnlyList<CustomFormatter>? _customFormatters;
        private readonly RequisitesGenerationOptions _options;
        private readonly IBindingCustomizationProvider? _customizationProvider;
        /// <summary>
        /// Parts are sorted by ascending Order, so AddModelParts applies later parts over earlier
        /// ones; this is an empty array when no parts are registered.
        /// </summary>
        private readonly IBindingCustomizationProviderPart[] _customizationProviderParts;

        public DefaultBindingDataProvider(ITargetDbAdapter dbAdapter, IAppCache lazyCache, IHbmTypeTranslator typeTranslator,
            FieldFormatter fieldFormatter, IOptions<RequisitesGenerationOptions> options, IBindingCustomizationProvider? customizationProvider = null,
            IEnumerable<IBindingCustomizationProviderPart>? providerParts = null)
        {
            _dbAdapter = dbAdapter ?? throw new ArgumentNullException(nameof(dbAdapter));
            _db = dbAdapter.Db;
            _lazyCache = lazyCache ?? throw new ArgumentNullException(nameof(lazyCache));
            _typeTranslator = typeTranslator ?? throw new ArgumentNullException(nameof(typeTranslator));
            _customizationProvider = customizationProvider;
            // The descriptor list is read once here, so formatters registered later on the
            // FieldFormatter are not seen by this instance.
            _customFormatters = (fieldFormatter ?? throw new ArgumentNullException(nameof(fieldFormatter))).GetDescriptors()?.ToList();
            _options = options.Value;
            _customizationProviderParts = providerParts?.OrderBy(p => p.Order).ToArray() ?? Array.Empty<IBindingCustomizationProviderPart>();
        }

        /// <summary>
        /// Returns null when no allowed types are configured, not an empty list.
        /// </summary>
        public IReadOnlyList<string> ModelTypeNames => _options.AllowedModelTypes?.ToList();

        /// <summary>
        /// Returns (null, null) when no model's Id matches modelType. Otherwise it returns the
        /// trimmed binding data and the static models that were added alongside the root.
        /// </summary>
        public async Task<(BindingData? RootBindingData, ExtendedModel[] UnclaimedStaticModels)>
            GetRequisitesAsync(string? modelType, CancellationToken cancellationToken = default)
        {
            var customizations = _customizationProvider == null
                ? null
                : await _customizationProvider.GetBindingCustomizationAsync(modelType, cancellationToken);

            // A null result from the provider is treated as no customizations. The list is mutable
            // because AddModelParts appends new entries to it.
            var customization = (customizations ?? Array.Empty<BindingDataCustomization>()).ToList();

            // Model types are grouped case-insensitively, so "Order" and "order" count as a
            // duplicate. Null and empty keys form separate groups, but both are reported under the
            // common label.
            var duplicateGroups = customization
                                 .GroupBy(
                                      c => c.CustomizationForModelType,
                                      StringComparer.InvariantCultureIgnoreCase)
                                 .Where(g => g.Count() > 1)
                                 .ToArray();
            // Duplicates are checked before parts are added; entries from parts are merged into
            // matching entries rather than appended, so they cannot create duplicates here.
            if (duplicateGroups.Any())
            {
                throw new InvalidOperationException(
                    string.Format(
                        Errors.DuplicatedBindingDataCustomizations,
                        string.Join(", ",
                            duplicateGroups.Select(dc => string.IsNullOrWhiteSpace(dc.Key) ? CommonCustomizedModelKey : dc.Key)
                                           .ToArray()
                        )
                    )
                );
            }

            // This must run before the cache lookup and the per-type match below, because both
            // read the merged customization list.
            await AddModelParts(customization, modelType, cancellationToken);

            // The factory runs only on a cache miss. On a hit, the common customization gathered
            // in this call is not used to rebuild the common data. The cached object is cloned,
            // and the later steps work on the clone.
            var common = (BindingData)_lazyCache.GetOrAdd(CommonDataCacheKey + modelType, () =>
            {
                // The common customization is the one whose model type is blank.
                var common = customization.SingleOrDefault(c => string.IsNullOrWhiteSpace(c.CustomizationForModelType));
                var commonBindingData = GenerateBindingData(common);
                if (commonBindingData == null || !commonBindingData.Models.NullableAny())
                {
                    throw new InvalidOperationException(Errors.HasNoBindingData);
                }

                // The allowed-type filter is only a check that at least one allowed model exists.
                // The cached binding data keeps every generated model, including ones not allowed.
                var allowedModels = _options.AllowedModelTypes.NullableAny()
                    ? commonBindingData.Models.Where(m => _options.AllowedModelTypes.Contains(m.Id, StringComparer.InvariantCultureIgnoreCase)).ToArray()
                    : commonBindingData.Models;

                if (!allowedModels.Any())
                {
                    throw new InvalidOperationException(Errors.HasNoBindingData);
                }

                return commonBindingData;
            }).Clone();

            // The per-type customization is matched case-insensitively, the same way as the
            // duplicate check above.
            var modelCustomizer = customization.SingleOrDefault(c => string.Equals(c.CustomizationForModelType,
                modelType, StringComparison.InvariantCultureIgnoreCase));

            BindingData common2;
            if (modelCustomizer == null)
            {
                common2 = common;
            }
            else
            {
                // deriving of model properties for modelType
                var derivedVirtuals = DeriveProperties(modelCustomizer.Models, common.Models);
                // The derived virtual models are the customization's own instances, changed in
                // place, so the union adds none of them a second time.
                modelCustomizer.Models = modelCustomizer.Models.Union(derivedVirtuals).ToArray();
                // The type-specific customization is merged over the common data, dropping the
                // model types it lists for exclusion.
                common2 = RequisitesMerger.Merge(modelCustomizer, common, modelCustomizer.ExcludeModelTypes);
            }

            // Static models are taken after the per-type merge, so statics added or changed by it count.
            var additionalStaticModels = common2.Models.OfType<ExtendedModel>()
                                                .Where(m => m.IsStatic).ToArray();

            // The allowed-model check is repeated after the merge, because excluded model types
            // can leave no allowed model.
            if (!(_options.AllowedModelTypes.NullableAny()
                    ? common2.Models.Where(m => _options.AllowedModelTypes.Contains<string>(m.Id, StringComparer.InvariantCultureIgnoreCase)).ToArray()
                    : common2.Models
                ).Any())
            {
                throw new InvalidOperationException(Errors.HasNoBindingData);
            }

            // A case-insensitive match; SingleOrDefault throws if two models differ only in letter
            // case.
            var rootModel = common2.Models.SingleOrDefault(m => string.Equals(m.Id, modelType, StringComparison.InvariantCultureIgnoreCase));

            if (rootModel == null)
            {
                return (RootBindingData: null, UnclaimedStaticModels: null);
            }

            rootModel.IsTab = true;

            // For example, a root with no properties and no static models ends with Models holding
            // just the root and Enums left null, because no enum property is found below.
            if (!rootModel.Properties.NullableAny() && !additionalStaticModels.Any())
            {
                // A root without properties and with no static models has nothing to walk, so
                // enums are dropped. Models is reset as well, but collection below rebuilds it from
                // the root anyway.
                common2.Models = new[] { rootModel };
                common2.Enums = null;
            }

            // Collection order is the root and everything it reaches depth-first, then each static
            // model and what it reaches.
            var models = new List<Model>();
            CollectModelSubTypes(common2.Models, rootModel, models);

            foreach (var model in additionalStaticModels)
            {
                CollectModelSubTypes(common2.Models, model, models);
                // CollectModelSubTypes hides any model with object properties, so static models
                // are made visible again after their walk.
                model.Visible = true;
            }

            // Static models already placed by the walk appear twice. DistinctBy keeps the first
            // occurrence by Id, compared case-sensitively.
            models.AddRange(additionalStaticModels);

            common2.Models = models.DistinctBy(rt => rt.Id).ToArray();

            // Set only after all walks, since a walk can hide the root when it has object
            // properties or is reached again from a static model.
            rootModel.Visible = true;

            // The root's enum properties are gathered here and again through models, which also
            // contains the root; the Distinct below removes the repeated ObjectIds.
            var properties = (rootModel.Properties ?? Array.Empty<ModelProperty>()).Where(p => p.Type == PropertyType.Enum).ToList();
            var enumTypes = models.Where(t => t.Properties.NullableAny(p => p.Type == PropertyType.Enum)).ToArray();

            if (enumTypes.Any())
            {
                properties.AddRange(enumTypes.SelectMany(t => t.Properties.Where(p => p.Type == PropertyType.Enum).ToArray()));
            }

            // Enums are filtered only when some collected model has an enum property; otherwise
            // Enums keeps whatever value it had.
            if (properties.Any())
            {
                var refEnumNames = properties.Select(p => p.ObjectId).Distinct().ToArray();
                // ObjectIds are deduplicated case-sensitively but matched against enum Ids
                // case-insensitively. A null Enums becomes an empty array.
                common2.Enums = common2.Enums?.Where(e => refEnumNames.Contains(e.Id, StringComparer.InvariantCultureIgnoreCase)).ToArray()
                                ?? Array.Empty<EnumData>();
            }

            // When both lists are non-empty they are united by Id, case-insensitively, with the
            // binding data's entries first. For example, [X, Y] and the service's [y, Z] give [X,
            // Y, Z]. Otherwise the service's list is used whenever it is not null, and the binding
            // data's list only when it is.
            common2.CustomFormatters = !common2.CustomFormatters.NullableAny()
                                    || !_customFormatters.NullableAny()
                ? _customFormatters?.ToArray() ?? common2.CustomFormatters
                : common2.CustomFormatters.UnionBy(_customFormatters, cf => cf.Id, StringComparer.InvariantCultureIgnoreCase).ToArray();

            return (common2, additionalStaticModels);
        }

        /// <summary>
        /// Returns null when the HBM model has no mapping with entities. Customizer models and
        /// enums are reused as the result instances, with generated values filling their unset
        /// fields.
        /// </summary>
        public BindingData? GenerateBindingData(BindingDataCustomization? commonCustomizer)
        {
            var customizedModels = commonCustomizer == null || !commonCustomizer.Models.NullableAny() ? Array.Empty<Model>() : commonCustomizer.Models;

            var hbmModel = _db.GetHbmModel();

            if (hbmModel == null || !hbmModel.hibernatemapping.NullableAny() || !hbmModel.hibernatemapping.Any(m => m.Entities.NullableAny()))
            {
                return null;
            }

            var result = new BindingData()
            {
                CustomFormatters = commonCustomizer?.CustomFormatters,
                Folders = commonCustomizer?.Folders
            };

            // Enum mappings from every HBM mapping are flattened into one list.
            var enumMappings = !hbmModel.hibernatemapping.Any(m => m.Enums.NullableAny())
                ? new List<HbmEnum>()
                : hbmModel.hibernatemapping.Where(m => m.Enums.NullableAny()).SelectMany(m => m.Enums).ToList();

            var customizedEnums = commonCustomizer == null || !commonCustomizer.Enums.NullableAny() ? Array.Empty<EnumData>() : commonCustomizer.Enums;

            var generatedEnums = new List<EnumData>();
            foreach (var enumMapping in enumMappings)
            {
                // Enum customizations are matched by exact, case-sensitive Id; two with the same
                // Id make SingleOrDefault throw.
                var customEnum = customizedEnums.SingleOrDefault(c => c.Id == enumMapping.Name);
                var enumData = GenerateEnumData(enumMapping, customEnum);
                if (enumData != null)
                {
                    generatedEnums.Add(enumData);
                }
            }
            result.Enums = generatedEnums.ToArray();

            var entityMappings = hbmModel.hibernatemapping.Where(m => m.Entities.NullableAny()).SelectMany(m => m.Entities).ToList();

            var models = new List<Model>();
            // Virtual models never match an entity; DeriveProperties handles them after all entity
            // models exist.
            var realCustomizerModels = customizedModels.Where(m => m is not VirtualModel).ToArray();

            foreach (var entityMapping in entityMappings)
            {
                var customModel = realCustomizerModels.SingleOrDefault(c => c.Id == entityMapping.Name);
                // The full customizer model list, virtual models included, is passed so
                // relationship properties can follow the visibility of their target model's
                // customization.
                var model = GenerateEntityModel(entityMapping, customModel, result.Enums, commonCustomizer?.Models);

                if (model != null)
                {
                    models.Add(model);
                }
            }

            // Runs after the entity loop because a virtual model's SourceModelId must resolve to
            // an already generated model.
            var derivedVirtuals = DeriveProperties(customizedModels, models);

            result.Models = models.Concat(derivedVirtuals).ToArray();

            return result;
        }

        /// <summary>
        /// Walks depth-first from model through object properties, adding each model to
        /// modelCollection once, with Ids compared case-insensitively. A model already in the
        /// collection is not walked again, which also stops cyclic references. It throws when an
        /// object property's ObjectId names no model in allModels.
        /// </summary>
        private static void CollectModelSubTypes(Model[] allModels, Model model, List<Model> modelCollection)
        {
            var getFromCollection = modelCollection.Any(m => string.Equals(model.Id, m.Id, StringComparison.InvariantCultureIgnoreCase));
            // When the Id is already collected, the collected instance is used, so the sorting and
            // hiding below act on that instance.
            model = getFromCollection ? modelCollection.Single(m => string.Equals(model.Id, m.Id, StringComparison.InvariantCultureIgnoreCase)) : model;

            if (!getFromCollection)
            {
                modelCollection.Add(model);
            }

            // Properties are sorted by Order, with a missing Order treated as Int16.MaxValue, then
            // by Title. For example, orders 2, null and 1 come out as 1, 2, null.
            model.Properties = (model.Properties?.OrderBy(g => g.Order ?? Int16.MaxValue).ThenBy(g => g.Title) ?? null)?.ToArray();

            var objProperties = model.Properties?.Where(p => p.Type == PropertyType.Object).ToList();
            // Models without object properties return before the hiding below, so they keep their
            // visibility.
            if (!objProperties.NullableAny())
            {
                return;
            }

            foreach (var objProp in objProperties!)
            {
                // The guard keeps a model that was already collected from recursing into its
                // references again.
                if (!getFromCollection) // don't go deeper if type already there
                {
                    var subModel = allModels.SingleOrDefault(m => string.Equals(m.Id, objProp.ObjectId, StringComparison.InvariantCultureIgnoreCase))
                                 ?? throw new InvalidOperationException(
                                        string.Format(Errors.ModelPropertyReferencesUnknownModel, objProp.Id, model.Id, objProp.ObjectId));
                    CollectModelSubTypes(allModels, subModel, modelCollection);
                }
            }

            // Every model with object properties that the walk reaches is hidden.
            // GetRequisitesAsync shows the root and the static models again afterwards.
            model.Visible = false;
        }

        /// <summary>
        /// Each virtual model is handled in one of two ways. Without a SourceModelId, its
        /// properties are only validated. With one, its properties are combined with the source
        /// model's. The returned array holds the same virtual model instances, changed in place.
        /// </summary>
        private static VirtualModel[] DeriveProperties(Model[]? customizerModels, IEnumerable<Model> models)
        {
            if (customizerModels is not { Length: > 0 })
            {
                return Array.Empty<VirtualModel>();
            }

            var virtualModels = customizerModels.Where(c => c is VirtualModel).Cast<VirtualModel>().ToArray();

            foreach (var virtualModel in virtualModels)
            {
                if (string.IsNullOrWhiteSpace(virtualModel.SourceModelId))
                {
                    // no derive operations, just virtual model
                    foreach (var property in virtualModel.Properties!)
                    {
                        if (string.IsNullOrWhiteSpace(property.Id))
                        {
                            throw virtualModel.CreateInvalidEmptyPropertyException(nameof(ModelProperty.Id), string.Empty);
                        }

                        if (string.IsNullOrWhiteSpace(property.Title))
                        {
                            throw virtualModel.CreateInvalidEmptyPropertyException(nameof(ModelProperty.Title), property.Id);
                        }

                        // The check applies to both Enum and Object properties, because both need
                        // ObjectId to name the target.
                        if (property.Type is PropertyType.Enum or PropertyType.Object && string.IsNullOrWhiteSpace(property.ObjectId))
                        {
                            throw virtualModel.CreateInvalidPropertyException(
                                nameof(ModelProperty.ObjectId), property.Id,
                                Errors.ObjectIdInPropertyIsEmptyForObjectOrEnum);
                        }

                        if (property is ModelVirtualProperty virtualProperty)
                        {
                            if (virtualProperty.CSharpType == null)
                            {
                                throw virtualModel.CreateInvalidEmptyPropertyException(nameof(ModelVirtualProperty.CSharpType), property.Id);
                            }

                            if (virtualProperty.Evaluate == null)
                            {
                                throw virtualModel.CreateInvalidEmptyPropertyException(nameof(ModelVirtualProperty.Evaluate), property.Id);
                            }
                        }
                    }
                }
                else
                {
                    // derive virtual model properties from source model
                    var sourceModel = models.SingleOrDefault(m => m.Id == virtualModel.SourceModelId);

                    if (sourceModel == null)
                    {
                        throw new InvalidOperationException(
                            string.Format(Errors.VirtualModelSourceNotFound, virtualModel.SourceModelId, virtualModel.Id));
                    }
                    // The result starts with the virtual model's own properties. Source properties
                    // without an override are appended only when DeriveProperties is set.
                    var virtualProperties = virtualModel.Properties?.ToList() ?? new List<ModelProperty>();

                    foreach (var originalProperty in sourceModel.Properties!)
                    {
                        // Override instances are already in virtualProperties, so the changes made
                        // to them below end up in the result.
                        var virtualPropertyOverride = virtualModel.Properties?.SingleOrDefault(p => string.Equals(p.Id, originalProperty.Id, StringComparison.InvariantCultureIgnoreCase));

                        if (virtualPropertyOverride == null)
                        {
                            // add into virtual model
                            if (virtualModel.DeriveProperties)
                            {
                                virtualProperties.Add(originalProperty);
                            }

                            continue;
                        }

                        // An override without a Type takes all type-related fields from the
                        // source. An override whose Type differs from the source is allowed only
                        // for a ModelVirtualProperty.
                        if (!virtualPropertyOverride.Type.HasValue)
                        {
                            virtualPropertyOverride.Type = originalProperty.Type;
                            virtualPropertyOverride.ControlType = originalProperty.ControlType;
                            virtualPropertyOverride.ObjectId = originalProperty.ObjectId;
                            virtualPropertyOverride.IsArray = originalProperty.IsArray;
                            virtualPropertyOverride.Formatters = originalProperty.Formatters;
                        }
                        else if (virtualPropertyOverride.Type != originalProperty.Type && virtualPropertyOverride is not ModelVirtualProperty)
                        {
                            throw virtualModel.CreateInvalidPropertyException(
                                virtualPropertyOverride.Id,
                                Errors.VirtualModelDerivedPropertyTypeDiffers);
                        }

                        virtualPropertyOverride.Title ??= originalProperty.Title;
                        virtualPropertyOverride.Description ??= originalProperty.Description;

                        // When Type was copied above, this adds nothing new. When the override set
                        // the same Type, it fills ControlType and ObjectId only if unset, but
                        // IsArray always comes from the source.
                        if (virtualModel.DeriveProperties && virtualPropertyOverride.Type == originalProperty.Type)
                        {
                            virtualPropertyOverride.ControlType ??= originalProperty.ControlType;
                            virtualPropertyOverride.ObjectId ??= originalProperty.ObjectId;
                            virtualPropertyOverride.IsArray = originalProperty.IsArray;
                        }
                    }

                    virtualModel.Properties = virtualProperties.ToArray();
                }
            }

            return virtualModels;
        }

        /// <summary>
        /// Values from a customizer win entirely. Only when the customizer has none are values
        /// built from the mapping's HbmValue children, with Id from value1 and Value from Name.
        /// This path never returns null.
        /// </summary>
        private EnumData? GenerateEnumData(HbmEnum mapping, EnumData? customizer)
        {
            var result = customizer ?? new EnumData();

            // With a null column, the enum's Id becomes the mapping name.
            SetBindingModelBaseFields(mapping.Name, null, result);

            if (result.Values.NullableAny())
            {
                return result;
            }

            var values = new List<EnumValue>();

            foreach (var item in mapping.Children)
            {
                if (item is HbmValue hbmValue)
                {
                    values.Add(new EnumValue()
                    {
                        Id = hbmValue.value1,
                        Value = hbmValue.Name,
                        Localized = TryLocalizeName(mapping.Name, hbmValue.Name),
                    });
                }
            }

            result.Values = values.ToArray();

            return result;
        }

        /// <summary>
        /// Builds or fills the model for one entity mapping: customizer-only properties first, then
        /// id keys, then mapped properties, then virtual properties.
        /// </summary>
        private Model? GenerateEntityModel(IEntityMapping mapping, Model? customizer, EnumData[] enums, Model[]? modelCustomizers)
        {
            var result = customizer ?? new Model();
            var customProperties = customizer?.Properties ?? Array.Empty<ModelProperty>();

            SetBindingModelBaseFields(mapping.Name, null, result);
            result.PluralName = mapping.PluralName;

            var excludedKeys = new List<string[]>();

            // Each many-to-one's column names are recorded as an ordered array. Later, a plain
            // property with the same column sequence is skipped. For example, columns [a, b]
            // exclude a property on [a, b] but not one on [b, a].
            if (_options.ExcludeForeginKeys)
            {
                var foreignKeys = mapping.Properties.Where(p => p is HbmManyToOne someHbmManyToOne && someHbmManyToOne.Columns.NullableAny())
                                         .Cast<HbmManyToOne>().ToArray();
                if (foreignKeys.Any())
                {
                    excludedKeys.AddRange(foreignKeys.Select(fk => fk.Columns.Select(c => c.name).ToArray()).ToArray());
                }
            }

            // Non-virtual customizer properties with no mapped property of the same name are kept
            // as they are, as extra properties.
            var generatedProperties = customProperties.Where(p => p is not ModelVirtualProperty).Where(p => !mapping.Properties.Any(mp => mp.Name == p.Id))
                                                      .ToList();

            // A simple id takes precedence over a composite id. Each key property is marked as an
            // id and hidden, whatever the customizer set.
            var idMapping = mapping.Children.SingleOrDefault(c => c is HbmId) ?? mapping.Children.SingleOrDefault(c => c is HbmCompositeId);
            // renaming id is not supported
            if (idMapping is HbmId idHbmMapping)
            {
                var propModel = customProperties.SingleOrDefault(c => c.Id == idHbmMapping.Name) ?? new ModelProperty();
                propModel.Id = idHbmMapping.Name;
                propModel.IsId = true;
                propModel.Visible = false;

                // An id whose type cannot be translated stops generation for the whole binding
                // data.
                var autoType = _typeTranslator.Translate(idHbmMapping.Type, enums) ?? throw new InvalidOperationException(string.Format(Errors.ModelPrimaryKeyTypeIsUndefined, result.Id));

                propModel.Type = autoType.Type;
                propModel.StorageType = autoType.StorageType;

                generatedProperties.Add(propModel);
            }
            else if (idMapping is HbmCompositeId compositeId)
            {
                foreach (var keyProp in compositeId.Children.Where(c => c is HbmKeyProperty).Cast<HbmKeyProperty>())
                {
                    var propModel = customProperties.SingleOrDefault(c => c.Id == keyProp.Name) ?? new ModelProperty();
                    propModel.Id = keyProp.Name;
                    propModel.IsId = true;
                    propModel.Visible = false;

                    var autoType = _typeTranslator.Translate(keyProp.Type, enums) ?? throw new InvalidOperationException(string.Format(Errors.ModelPrimaryKeyTypeIsUndefined, result.Id));

                    propModel.Type = autoType.Type;
                    propModel.StorageType = autoType.StorageType;

                    generatedProperties.Add(propModel);
                }
            }

            foreach (var propertyMapping in mapping.Properties)
            {
                if (propertyMapping is HbmProperty propertyHb && propertyHb.Columns.NullableAny() && excludedKeys.Any(ec =>
                            ec.SequenceEqual(propertyHb.Columns.Select(c => c.name))))
                {
                    // we are excluding foreign key properties
                    continue;
                }

                var propertyModel = customProperties.SingleOrDefault(c => c.Id == propertyMapping.Name);

                var generatedProperty = GenerateModelProperty(mapping.Name, propertyMapping, propertyModel, enums, modelCustomizers);

                if (generatedProperty != null)
                {
                    generatedProperties.Add(generatedProperty);

                    // With no customizer, or one set to show only customized properties, a mapped
                    // property without its own customization is generated but hidden.
                    if ((customizer == null || customizer is ExtendedModel { ShowOnlyCustomizedProperties: true }) && propertyModel == null)
                    {
                        generatedProperty.Visible = false;
                    }
                }
            }

            // Virtual properties are added only when no property with the same Id already exists,
            // compared case-insensitively, so a mapped property wins.
            foreach (var virtualProperty in customProperties.Where(p => p is ModelVirtualProperty).ToList())
            {
                if (!generatedProperties.Any(p => string.Equals(p.Id, virtualProperty.Id, StringComparison.InvariantCultureIgnoreCase)))
                {
                    generatedProperties.Add(virtualProperty);
                }
            }

            result.Properties = generatedProperties.ToArray();

            return result;
        }

        /// <summary>
        /// Merges each part's customizations into the list in part order. A part entry is used only
        /// when its model type is null or equals modelType case-insensitively. An entry with no
        /// matching model type in the list is appended as it is; otherwise it is merged into the
        /// matching entry.
        /// </summary>
        private async Task AddModelParts(ICollection<BindingDataCustomization> customization, string? modelType, CancellationToken cancellationToken = default)
        {
            foreach (var part in _customizationProviderParts)
            {
                var parts = (await part.GetBindingCustomizationAsync(modelType, cancellationToken) ?? Array.Empty<BindingDataCustomization>())
                    .Where(c => c.CustomizationForModelType == null || c.CustomizationForModelType.Equals(modelType, StringComparison.InvariantCultureIgnoreCase));
                foreach (var bindingDataCustomizationPart in parts)
                {
                    // string.Equals treats two nulls as equal, so a part's common entry merges
                    // into the base common entry.
                    var baseCustomization = customization.SingleOrDefault(c =>
                        string.Equals(bindingDataCustomizationPart.CustomizationForModelType, c.CustomizationForModelType,
                            StringComparison.InvariantCultureIgnoreCase));

                    if (baseCustomization == null)
                    {
                        customization.Add(bindingDataCustomizationPart);
                        continue;
                    }

                    // Returns the part's array when the base is empty, and the base's when the
                    // part is empty. Otherwise it drops base items that the filter marks as
                    // clashing with any part item, then appends the part items. For example, base
                    // formatters [F1, F2] and part [f2, F3] give [F1, f2, F3]. Templates have no
                    // filter, so they are simply concatenated.
                    TData[] UnionCustomizations<TData>(Func<BindingDataCustomization, TData[]?> getData, Func<TData, TData, bool>? filter = null)
                    {
                        var baseCustomizations = getData(baseCustomization);
                        var partCustomizations = getData(bindingDataCustomizationPart);

                        if (!baseCustomizations.NullableAny())
                        {
                            return partCustomizations;
                        }

                        if (!partCustomizations.NullableAny())
                        {
                            return baseCustomizations;
                        }

                        var filteredBaseCustomizations = filter == null ? baseCustomizations : baseCustomizations.Where(bd => partCustomizations.All(pd => filter(bd, pd)));

                        return filteredBaseCustomizations.Concat(partCustomizations).ToArray();
                    }

                    baseCustomization.CustomFormatters = UnionCustomizations(c => c.CustomFormatters, (cf1, cf2) => !cf1.Id.Equals(cf2.Id, StringComparison.InvariantCultureIgnoreCase));
                    baseCustomization.Folders = UnionCustomizations(c => c.Folders, (cf1, cf2) => !cf1.Name.Equals(cf2.Name, StringComparison.InvariantCultureIgnoreCase));
                    baseCustomization.Enums = UnionCustomizations(c => c.Enums, (cf1, cf2) => !cf1.Id.Equals(cf2.Id, StringComparison.InvariantCultureIgnoreCase));
                    baseCustomization.Templates = UnionCustomizations(c => c.Templates);

                    var models = baseCustomization.Models;

                    if (models.NullableAny())
                    {
                        var allModels = models!.ToList();
                        var baseModels = bindingDataCustomizationPart.Models ?? Array.Empty<Model>();

                        foreach (var model in baseModels)
                        {
                            var customized = models!.SingleOrDefault(m => m.Id.Equals(model.Id, StringComparison.InvariantCultureIgnoreCase));

                            // A model part must target a model with the same Id that already
                            // exists in the base entry and is of the matching kind. An override
                            // part replaces that model with a clone of itself. Any other part is
                            // merged over a clone of the existing model, with fields the part
                            // leaves null kept from the existing one.
                            if (model is IModelPart modelPart)
                            {
                                if (customized == null)
                                {
                                    throw new InvalidOperationException(string.Format(Errors.ModelForModelPartNotFound, model.Id));
                                }

                                if ((model is ExtendedModelPart && customized is not ExtendedModel) || (model is VirtualModelPart && customized is not VirtualModel))
                                {
                                    throw new InvalidOperationException(string.Format(
                                        Errors.IncorrectModelPartTypeForModel, model.Id, model.GetType().Name, customized.GetType().Name));
                                }

                                allModels.Remove(customized);

                                if (modelPart.Override)
                                {
                                    allModels.Add(model.Clone());
                                }
                                else
                                {
                                    // merge model part with existing
                                    var resultModel = (Model)customized.Clone();
                                    resultModel.Title = model.Title ?? customized.Title;
                                    resultModel.PluralName = model.PluralName ?? customized.PluralName;
                                    resultModel.Description = model.Description ?? customized.Description;
                                    resultModel.Visible = model.Visible ?? customized.Visible;
                                    resultModel.Order = model.Order ?? customized.Order;

                                    if (model.Properties.NullableAny())
                                    {
                                        // The part's properties replace existing ones with the
                                        // same Id, case-insensitively, and are appended after the
                                        // existing properties that remain.
                                        resultModel.Properties = new[] { customized.Properties.Where(p => model.Properties.All(np => !np.Id.Equals(p.Id, StringComparison.InvariantCultureIgnoreCase))), model.Properties }
                                                               .SelectMany(z => z)
                                                               .ToArray();
                                    }
                                    
                                    allModels.Add(resultModel);
                                }

                                continue;
                            }

                            // A plain model, meaning one that is not a model part, may only add a
                            // new Id; reusing an existing Id is rejected.
                            if (customized != null)
                            {
                                throw new InvalidOperationException(string.Format(Errors.IncorrectModelPartType, model.Id, nameof(ExtendedModelPart),
                                    nameof(VirtualModelPart), model.GetType().Name));
                            }

                            allModels.Add(model);
                        }

                        baseCustomization.Models = allModels.ToArray();
                    }
                    else
                    {
                        // When the base entry has no models, the part's models are taken as they
                        // are, model parts included, without the checks above.
                        baseCustomization.Models = bindingDataCustomizationPart.Models ?? Array.Empty<Model>();
                    }
                }
            }
        }

        /// <summary>
        /// Id is always overwritten, with the column preferred over the table. Title, Description
        /// and Visible are set only when still null, so customizer values survive.
        /// </summary>
        private void SetBindingModelBaseFields(string table, string? column, BindingModelBase model)
        {
            model.Id = column ?? table;
            model.Title ??= TryLocalizeName(table, column);
            model.Description ??= TryGetDescription(table, column);
            model.Visible ??= true;
        }

        /// <summary>
        /// Returns null when the mapping is not readable through the API, is an unmapped plain
        /// property, or has a type the translator cannot handle. The customizer receives its Id,
        /// Title and Description before the last two checks, even when null is returned.
        /// </summary>
        private ModelProperty? GenerateModelProperty(string modelId, IEntityPropertyMapping mapping,
            ModelProperty? customizer, EnumData[] enums, Model[]? modelCustomizers)
        {
            var generated = customizer ?? new ModelProperty();

            if (mapping is not IApiAccessibleProperty apiAccessible || !apiAccessible.ApiAccess.HasFlag(HbmPropertyApiAccess.Read))
            {
                return null;
            }

            SetBindingModelBaseFields(modelId, mapping.Name, generated);

            if (mapping is HbmProperty hbmProperty)
            {
                if (!hbmProperty.Mapped)
                {
                    return null;
                }

                var translated = _typeTranslator.Translate(hbmProperty.Type, enums);

                if (translated == null)
                {
                    return null;
                }

                // A customizer may change a mapped property's type only through a
                // ModelVirtualProperty.
                if (generated.Type != null && generated.Type != translated.Type && !(generated is ModelVirtualProperty))
                {
                    throw new InvalidOperationException(string.Format(Errors.ModelPropertyTypeOverridingProhibited,
                        mapping.Name, modelId));
                }

                generated.Type ??= translated.Type;
                // StorageType always comes from the mapping, even when the customizer set one.
                generated.StorageType = translated.StorageType;

                if (generated.Type == PropertyType.Enum)
                {
                    generated.ObjectId ??= translated.ObjectId;
                }

                generated.ControlType ??= translated.ControlType;
            }
            else if (mapping is IRelationship || (mapping is HbmSet { ElementRelationship: IRelationship }))
            {
                // Relationship properties must stay Object unless the customizer is a
                // ModelVirtualProperty. In that case a non-Object type skips the relationship
                // setup below.
                if (generated.Type != null && (generated.Type != PropertyType.Object && !(generated is ModelVirtualProperty)))
                {
                    throw new InvalidOperationException(string.Format(Errors.ModelPropertyTypeOverridingProhibited,
                        mapping.Name, modelId));
                }

                if (generated.Type == null || generated.Type == PropertyType.Object)
                {
                    var realRelation = mapping as IRelationship ?? (IRelationship)((HbmSet)mapping).ElementRelationship;
                    generated.Type ??= PropertyType.Object;
                    generated.DisplayAs ??= DisplayMode.NodeDefaultIcon;
                    generated.ObjectId ??= realRelation.Class.GetClassName();

                    var customDerived = modelCustomizers?.FirstOrDefault(mc => mc.Id == generated.ObjectId);

                    if (customDerived != null)
                    {
                        // The property is hidden when the target model's customization is
                        // explicitly hidden; otherwise its visibility stays as it is.
                        generated.Visible = customDerived.Visible == false ? false : generated.Visible;
                    }

                    // One-to-many relations become arrays and are polymorphic when a discriminator
                    // property reference is set. DisplayAs is forced here, overriding any
                    // customizer value.
                    if (realRelation is HbmOneToMany)
                    {
                        generated.IsArray = true;
                        generated.IsPolymorph = ((HbmOneToMany)realRelation).discriminatorpropertyref != null;
                        generated.DisplayAs = DisplayMode.NodeDefaultIcon;
                    }
                }
            }

            return generated;
        }

        /// <summary>
        /// Falls back to the column name, then the table name, when the adapter gives a blank
        /// translation.
        /// </summary>
        private string TryLocalizeName(string tableName, string? columnName = null)
        {
            var translated = _dbAdapter.TryLocalizeName(tableName, columnName);
            if (!string.IsNullOrWhiteSpace(translated))
            {
                return translated;
            }

            return columnName ?? tableName;
        }

        private string? TryGetDescription(string tableName, string? columnName = null)
        {
            return _dbAdapter.TryGetDescription(tableName, columnName);
        }
    }
}
