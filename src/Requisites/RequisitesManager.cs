/*
 * Serves print-binding metadata (models and their properties) for one model type, taken from the
 * first registered provider that claims that type name. The first successful InitializeAsync
 * caches the binding data and custom models on the instance. The lookups, the visibility-filtered
 * copies and the dotted data-path resolution all read that cached data. Before initialization,
 * TryGetModelInfo and TryGetDataPathRequisites report failure and GetCustomModelsAsync yields
 * null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Briraria.Platform.PrintService.Extensions;
using Briraria.Platform.PrintService.Localization;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Field.Formatter;
using Briraria.Platform.PrintService.Render.Data;
using Briraria.Platform.PrintService.Requisites.Models;
using Briraria.Platform.PrintService.Requisites.Utils;
using Briraria.Platform.Storage;
using Microsoft.Extensions.Options;

namespace Briraria.Platform.PrintService.Requisites;

public class RequisitesManager : IRequisitesManager
{
    private const string CommonCustomizedModelKey = "Common";
    private const string CommonDataCacheKey = nameof(RequisitesManager) + "_BindingData_generated_" + CommonCustomizedModelKey;

    private readonly ITargetDbAdapter _dbAdapter;
    private readonly IDbContext _db;
    private readonly IHbmTypeTranslator _typeTranslator;
    private readonly IReadOnlyList<CustomFormatter> _customFormatters;
    private readonly RequisitesGenerationOptions _options;
    private readonly IReadOnlyList<IBindingDataProvider> _providers;
    /// <summary>
    /// Set together by InitializeAsync from a provider result and never reset afterwards.
    /// </summary>
    private BindingData _modelBindingData;
    private ExtendedModel[] _customModels;

    public RequisitesManager(ITargetDbAdapter dbAdapter, IHbmTypeTranslator typeTranslator, FieldFormatter fieldFormatter,
        IOptions<RequisitesGenerationOptions> options, IEnumerable<IBindingDataProvider> providers)
    {
        _dbAdapter = dbAdapter ?? throw new ArgumentNullException(nameof(dbAdapter));
        _db = dbAdapter.Db;
        _typeTranslator = typeTranslator ?? throw new ArgumentNullException(nameof(typeTranslator));
        _customFormatters = (fieldFormatter ?? throw new ArgumentNullException(nameof(fieldFormatter))).GetDescriptors()?.ToList();
        // The duplicate check runs before the providers are stored, so a conflicting registration
        // fails at construction rather than at lookup.
        _options = options.Value;

        // Model type names must be unique across providers, ignoring case as the lookup does;
        // empty or null names are ignored, and any duplicate stops construction.
        var wrongProviders = providers.SelectMany(p => p.ModelTypeNames?.Where(mn => !string.IsNullOrEmpty(mn)) ?? [])
            .ToArray()
            .GroupBy(model => model, StringComparer.InvariantCultureIgnoreCase)
            .Where(group => group.Count() > 1)
            .ToList();

        if (wrongProviders.Any())
            throw new InvalidOperationException(string.Format(Errors.DuplicateRequisiteModel, string.Join(", ", wrongProviders.Select(dc => dc.Key))));

        _providers = providers.ToList() ?? throw new ArgumentNullException(nameof(providers));
    }

    /// <summary>
    /// Loads only once per instance: after the first success, a call with a different modelType
    /// returns at once and the data cached for the first type stays in use.
    /// </summary>
    public async Task InitializeAsync(string modelType, CancellationToken cancellationToken = default)
    {
        if (_modelBindingData != null)
            return;

        // Name matching ignores case, and the loop stops at the first provider that claims the
        // type; if none does, or the provider returns null binding data, the check below throws.
        foreach (var p in _providers)
            if (p.ModelTypeNames.NullableAny(mn => string.Equals(mn, modelType, StringComparison.InvariantCultureIgnoreCase)))
            {
                (_modelBindingData, _customModels) = await p.GetRequisitesAsync(modelType, cancellationToken);
                break;
            }

        if (_modelBindingData == null)
            throw new InvalidOperationException(string.Format(Errors.ModelBindingDataNotFound, modelType));
    }

    public Task<BindingData> GetBindingAsync(string type, CancellationToken cancellationToken = default) =>
        GetBindingAsync(type, true, cancellationToken);

    public async Task<BindingData> GetBindingAsync(string type, bool visibleFilter, CancellationToken cancellationToken = default)
    {
        await InitializeAsync(type, cancellationToken);
        // Filtering is applied to the object returned by Clone rather than to _modelBindingData
        // itself.
        var response = (BindingData)_modelBindingData.Clone();

        if (!visibleFilter)
            return response;

        //First, clear props
        foreach (var m in response.Models)
            m.Properties = m.Properties
                ?.Where(p => p.Visible != false)
                .ToArray();

        //Now filter models tree
        var usedModels = new List<Model>();

        // A model is kept if it has at least one visible property, and each model it references
        // through an Object property is then kept as well. The Contains check stops cycles, so two
        // models that reference each other are visited once each. A model with no remaining
        // properties is dropped, and its references are not followed.
        void AddUsedModelWithRecursion(Model model)
        {
            if (usedModels.Contains(model) || !model.Properties.NullableAny()) 
                return;
            
            usedModels.Add(model);
            
            foreach (var p in model.Properties.Where(p => p.Type == PropertyType.Object))
            {
                // This lookup compares ids exactly, unlike the case-insensitive lookups elsewhere.
                // A missing reference throws, and so does an id shared by several models, through
                // SingleOrDefault.
                var referenceModel = response.Models.SingleOrDefault(m => m.Id == p.ObjectId);
                
                if (referenceModel == null)
                    throw new InvalidOperationException(string.Format(Errors.ModelBindingDataNotFound, p.ObjectId));
                
                AddUsedModelWithRecursion(referenceModel);
            }
        }

        // Visible models are the roots; a hidden model survives only when a kept model references
        // it.
        foreach (var m in response.Models.Where(m => m.Visible != false))
            AddUsedModelWithRecursion(m);
        
        response.Models = usedModels.ToArray();
        
        return response;
    }

    public Task<string[]> GetModelsTypesAsync(CancellationToken cancellationToken = default) =>
        Task.FromResult(_options.AllowedModelTypes);

    /// <summary>
    /// Null until InitializeAsync has succeeded.
    /// </summary>
    public Task<ExtendedModel[]> GetCustomModelsAsync(CancellationToken cancellationToken = default) =>
        Task.FromResult(_customModels);

    public bool TryGetModelInfo(string modelId, out Model modelInfo)
    {
        modelInfo = null;

        if (_modelBindingData == null)
            return false;

        // SingleOrDefault throws if two models share an id that differs only in case.
        modelInfo = _modelBindingData.Models.SingleOrDefault(m => string.Equals(m.Id, modelId, StringComparison.InvariantCultureIgnoreCase));
        return modelInfo != null;
    }

    public Model GetModelInfo(string modelId)
    {
        if (!TryGetModelInfo(modelId, out var modelInfo))
            throw new InvalidOperationException(string.Format(Errors.UnknownDataModel, modelId));

        return modelInfo;
    }

    /// <summary>
    /// Splits the path, resolves the first element as a model, then walks the properties. For each
    /// position it tries the longest joined run of the remaining elements first, so a property
    /// whose id contains dots wins over nested navigation. Example "Order.Address.City": at i=1 it
    /// tries "Address.City" on Order; if that id exists, it adds a synthetic Object property
    /// "Address", advances i, and adds a clone of the property renamed "City". Otherwise it tries
    /// "Address", follows its ObjectId, and resolves "City" there. A single-element path returns
    /// the model with null props.
    /// </summary>
    public bool TryGetDataPathRequisites(string dataPath, out (Model model, ModelProperty[] props)? requisites)
    {
        requisites = default;

        if (string.IsNullOrWhiteSpace(dataPath))
            return false;

        var pathElements = dataPath.ParseDataPath();

        if (!TryGetModelInfo(pathElements[0], out var startModel))
            return false;

        if (pathElements.Length == 1)
        {
            requisites = (startModel, null);
            return true;
        }

        var currentModel = startModel;
        var modelPathProps = new List<ModelProperty>();

        for (var i = 1; i < pathElements.Length; i++)
        {
            // A non-Object property found earlier leaves currentModel null, so a scalar anywhere
            // but the last position makes the whole path fail.
            if (currentModel == null)
                return false;

            ModelProperty prop = null;

            int j;
            for (j = pathElements.Length; j > i && prop == null; j--)
            {
                var propIdComposition = pathElements.Skip(i).Take(j - i).ToArray();
                var pathElement = string.Join(".", propIdComposition);
                prop = currentModel.Properties?.SingleOrDefault(p => string.Equals(p.Id, pathElement, StringComparison.InvariantCultureIgnoreCase));

                if (prop != null && propIdComposition.Length > 1)
                {
                    for (var k = 0; k < (propIdComposition.Length - 1); k++)
                    {
                        var id = propIdComposition[k];
                        modelPathProps.Add(new ModelProperty(id) { Title = id, Type = PropertyType.Object, ObjectId = id, IsArray = false });
                        // Advancing i here skips the elements the composite match consumed; the
                        // outer loop's own increment then moves past the last one.
                        i++;
                    }

                    // The property is cloned before its Id is changed, so the model's stored
                    // property keeps its dotted id.
                    prop = (ModelProperty)prop.Clone();
                    prop.Id = propIdComposition.Last();
                }
            }

            if (prop == null)
                return false;

            modelPathProps.Add(prop);

            // Only Object properties lead to a next model; the ObjectId lookup ignores case and
            // yields null when no model matches.
            currentModel = prop.Type == PropertyType.Object ? _modelBindingData.Models.SingleOrDefault(m => string.Equals(m.Id, prop.ObjectId, StringComparison.InvariantCultureIgnoreCase)) : null;
        }

        requisites = (startModel, modelPathProps.ToArray());
        return true;
    }

    public (Model model, ModelProperty[] props) GetDataPathRequisites(string dataPath)
    {
        if (!TryGetDataPathRequisites(dataPath, out var requisites))
            throw new InvalidOperationException(string.Format(Errors.UnknownModelProperty, dataPath));

        return requisites.Value;
    }
}
