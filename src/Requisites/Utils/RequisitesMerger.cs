/*
 * Merges two sets of binding data: values set on the main side win, and null values are filled
 * from the secondary side. Each collection is matched by key, ignoring case. Items with the same
 * key are combined by a type-specific Merge, and items found on only one side are passed through
 * as the same objects. Models listed for exclusion are dropped, along with properties whose
 * ObjectId points at them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Briraria.Platform.PrintService.Extensions;
using Briraria.Platform.PrintService.Requisites.Models;

namespace Briraria.Platform.PrintService.Requisites.Utils
{
    public static class RequisitesMerger
    {
        public static BindingData Merge(BindingData main, BindingData secondary, string[] excludeModels = null)
        {
            if (main == null)
                throw new ArgumentNullException(nameof(main));
            // With no secondary, a clone is returned, so the caller never shares main's models;
            // excluded ids are removed from it as from any merge.
            if (secondary == null)
                return excludeModels.NullableAny() ? Merge((BindingData)main.Clone(), new BindingData(), excludeModels) : (BindingData)main.Clone();

            // Only Models receives excludeModels, which the per-model Merge uses to drop
            // properties. CustomFormatters get no merger, so for a shared id the main formatter is
            // kept unchanged and the secondary one is dropped.
            var models = MergeCollection(main.Models, secondary.Models, m => m.Id, Merge, excludeModels);

            // Модели только одной стороны не сливаются, поэтому каждая оставшаяся модель сливается
            // с пустой: так и у нее удаляются свойства, указывающие на исключенные модели.
            return new BindingData
            {
                Models = models.NullableAny() && excludeModels.NullableAny()
                    ? models.ExceptBy(excludeModels, m => m.Id, StringComparer.InvariantCultureIgnoreCase).Select(m => Merge(m, new Model(m.Id), excludeModels)).ToArray()
                    : models,
                Enums = MergeCollection(main.Enums, secondary.Enums, e => e.Id, Merge),
                Folders = MergeCollection(main.Folders, secondary.Folders, g => g.Name, Merge),
                CustomFormatters = MergeCollection(main.CustomFormatters, secondary.CustomFormatters, cf => cf.Id, null)
            };
        }

        public static Model Merge(Model main, Model secondary, string[] excludeModels = null)
        {
            // Starts from a clone of main, so neither input is changed; PluralName and IsTab are
            // filled only where main left them null.
            var res = MergeBindingModelBaseFields(main, secondary);
            res.PluralName ??= secondary.PluralName;
            res.IsTab ??= secondary.IsTab;
            res.Properties = MergeCollection(main.Properties, secondary.Properties, e => e.Id, Merge);
            // Properties that point at an excluded model are removed, comparing ids without regard
            // to case; properties with no ObjectId always stay.
            res.Properties = res.Properties.NullableAny() && excludeModels.NullableAny()
                ? res.Properties.Where(p => p.ObjectId == null || !excludeModels.Contains(p.ObjectId, StringComparer.InvariantCultureIgnoreCase)).ToArray()
                : res.Properties;

            return res;
        }

        public static EnumData Merge(EnumData main, EnumData secondary)
        {
            var res = MergeBindingModelBaseFields(main, secondary);
            // Values are not merged item by item: the secondary array is taken as a whole, and
            // only when main has none.
            res.Values ??= secondary.Values;

            return res;
        }

        /// <summary>
        /// Name and Title always come from main, even when Title is null; only ParentName falls
        /// back to the secondary folder.
        /// </summary>
        public static RequisiteFolder Merge(RequisiteFolder main, RequisiteFolder secondary) =>
            new RequisiteFolder(
                main.Name,
                main.Title,
                main.ParentName ?? secondary.ParentName
            );

        public static ModelProperty Merge(ModelProperty main, ModelProperty secondary)
        {
            var res = MergeBindingModelBaseFields(main, secondary);
            // When main has no type, the whole group is taken from secondary, overwriting any
            // ControlType, ObjectId, IsArray or Formatters that main had.
            if (main.Type == null)
            {
                res.Type = secondary.Type;
                res.ControlType = secondary.ControlType;
                res.ObjectId = secondary.ObjectId;
                res.IsArray = secondary.IsArray;
                res.Formatters = secondary.Formatters;
            }
            res.StorageType ??= secondary.StorageType;
            res.DisplayAs ??= secondary.DisplayAs;
            res.FolderName ??= secondary.FolderName;
            res.IsId ??= secondary.IsId;
            res.IsPolymorph = res.IsPolymorph || secondary.IsPolymorph;
            return res;
        }

        /// <summary>
        /// Adapts a two-argument merger to the three-argument form and ignores the exclude list; a
        /// null merger stays null.
        /// </summary>
        private static TModel[] MergeCollection<TModel>(
            IEnumerable<TModel> main, 
            IEnumerable<TModel> secondary, 
            Func<TModel, string> keySelector, 
            Func<TModel, TModel, TModel> modelTypeMerger)
            where TModel : class =>
                MergeCollection(main, secondary, keySelector, modelTypeMerger == null ? null : (m, s, _) => modelTypeMerger(m, s));

        private static TModel[] MergeCollection<TModel>(
            IEnumerable<TModel> main, 
            IEnumerable<TModel> secondary, 
            Func<TModel, string> keySelector, 
            Func<TModel, TModel, string[], TModel> modelTypeMerger,
            string[] excludeModels = null)
            where TModel : class
        {
            // If both sides are empty, the result is null. If one side is empty, the result is an
            // array of the other side's elements in their original order, neither merged nor
            // sorted.
            if (!main.NullableAny() && !secondary.NullableAny())
                return null;
            if (!secondary.NullableAny())
                return main.ToArray();
            if (!main.NullableAny())
                return secondary.ToArray();
            // Both sides are sorted by the same case-insensitive key order, which keeps
            // intersection and secondaryIntersection aligned by index for the merge step below.
            var orderedMain = main.OrderBy(keySelector, StringComparer.InvariantCultureIgnoreCase).ToArray();
            var orderedSecondary = secondary.OrderBy(keySelector, StringComparer.InvariantCultureIgnoreCase).ToArray();
            
            // IntersectBy keeps the main items whose key appears in secondary and drops repeated
            // keys, so each merged item carries main's spelling of the key.
            var intersection = orderedMain.IntersectBy(orderedSecondary.Select(keySelector), keySelector, StringComparer.InvariantCultureIgnoreCase).ToArray();
            if (!intersection.NullableAny())
                return orderedMain.Concat(orderedSecondary).ToArray();

            var intersectionKeys = intersection.Select(keySelector).ToArray();
            var secondaryIntersection = orderedSecondary.IntersectBy(intersectionKeys, keySelector, StringComparer.InvariantCultureIgnoreCase).ToArray();
            // Example: main [B, a] and secondary [A, C] sort to [a, B] and [A, C]; a matches A, so
            // the result is [B, C, merge(a, A)]: main-only items, then secondary-only items, then
            // merged items.
            var orderedList = orderedMain
                .ExceptBy(intersectionKeys, keySelector, StringComparer.InvariantCultureIgnoreCase)
                .Concat(orderedSecondary.ExceptBy(intersectionKeys, keySelector, StringComparer.InvariantCultureIgnoreCase)).ToList();
            
            orderedList.AddRange(
                intersection.Select((model, i) => modelTypeMerger == null ? model : modelTypeMerger(model, secondaryIntersection[i], excludeModels))
            );
            
            return orderedList.ToArray();
        }

        private static TModel MergeBindingModelBaseFields<TModel>(TModel main, TModel secondary)
            where TModel : BindingModelBase
        {
            // The cast depends on each subclass's Clone returning its own type; Title,
            // Description, Visible and Order are then filled from secondary only where main's are
            // null.
            var res = (TModel)main.Clone();
            res.Title ??= secondary.Title;
            res.Description ??= secondary.Description;
            res.Visible ??= secondary.Visible;
            res.Order ??= secondary.Order;
            return res;
        }
    }
}
