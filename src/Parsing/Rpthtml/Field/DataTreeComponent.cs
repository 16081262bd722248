/*
 * Builds and queries a tree of data-path components. A dot-separated path such as
 * Report.Plant.Staff is split. Its plain elements are resolved through IRequisitesManager into a
 * root model and a queue of model properties, each property becomes a child node, and $-prefixed
 * method elements become field modifiers on the node before them. Parent links are set through an
 * init accessor that keeps Depth, the parent's child list and a depth cap consistent, and walks up
 * the chain detect cycles. Find navigates an existing tree, GetOrAddComponentIgnoreMethods extends
 * it and adds extra paths from virtual properties, Clone deep-copies it, and Accept drives a
 * pre-order visitor.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Briraria.Platform.PrintService.Extensions;
using Briraria.Platform.PrintService.Localization;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Document.Structure.Var;
using Briraria.Platform.PrintService.Parsing.Rpthtml.Field.Method;
using Briraria.Platform.PrintService.Requisites;
using Briraria.Platform.PrintService.Requisites.Models;
using Briraria.Platform.PrintService.Requisites.Utils;
using Briraria.Platform.PrintService.Utils;
using ResX = Briraria.Platform.PrintService.Localization.Errors;

namespace Briraria.Platform.PrintService.Parsing.Rpthtml.Field
{
    /// <summary>
    /// One node of a data-path tree: the root stands for a requisites model and every other node
    /// for one model property under its parent.
    /// </summary>
    public class DataTreeComponent : IFieldPointer, ICloneable
    {
        /// <summary>
        /// Children are filled only by the Parent setter of a new child or by Clone, never directly
        /// by callers.
        /// </summary>
        private readonly List<DataTreeComponent> _childComponents = new List<DataTreeComponent>();
        /// <summary>
        /// Not readonly because the copying constructor assigns it a cloned list.
        /// </summary>
        private List<IFieldModifier> _modifiers = new List<IFieldModifier>();
        private readonly string _name;
        private readonly DataTreeComponent _parent;

        /// <summary>
        /// Builds a root node for the first path element and, unless the second element is a
        /// method, a chain of children down the path. For example, "Report.$top:5" gives only a
        /// root Report carrying modifier top with argument text "5".
        /// </summary>
        public DataTreeComponent(IRequisitesManager requisitesManager, string path)
        {
            _ = requisitesManager ?? throw new ArgumentNullException(nameof(requisitesManager));
            if (string.IsNullOrWhiteSpace(path)) throw new ArgumentNullException(nameof(path));
            // A path must begin with a model name, not a method element.
            if (path.StartsWith('$')) throw new InvalidOperationException(Localization.Errors.DataTreeStartsWithMethod);

            var parsedPath = path.ParseDataPath().ToList();
            if (parsedPath.All(pc => pc.StartsWith('$'))) // Если все части - методы, то от корня нельзя строить.
                throw new InvalidOperationException(Localization.Errors.DataTreeOnlyFromMethods);

            // Method elements are stripped before the lookup, so the requisites manager only sees
            // plain names; for "Report.Plant.$sum" it receives "Report.Plant".
            var cleanPath = string.Join(DataTreeComponent.PathDivider, parsedPath.Where(pc => !pc.StartsWith('$')));
            var (model, modelProperties) = requisitesManager.GetDataPathRequisites(cleanPath);

            if (model is VirtualModel)
                throw new InvalidOperationException(Localization.Errors.DataTreeRootCantBeVirtual);

            // IsRoot is set before any child is created, so the Parent setter of each child sees
            // this node as a proper root.
            IsRoot = true;
            _name = model.Id;
            Depth = 0;
            
            if (parsedPath.Count == 1) return; // Если в пути всего одна часть - все остальное прерывается.
            // When the second element is a method, it becomes a root modifier and every later
            // element is ignored, so "Report.$m.Plant" builds no Plant node.
            if (parsedPath.Count > 1 && parsedPath[1].StartsWith(DataTreeComponent.MethodCallPointerSymbol))
            {
                AddModifier(MethodInfoFromString(parsedPath[1]));
                return;
            }

            // parent always points at the most recently created node, so each method element
            // attaches to the plain element just before it.
            var parent = this;
            // The queue holds one property per plain element after the root, in path order, and is
            // consumed once per created child.
            var modelPropertiesQueue = new Queue<ModelProperty>(modelProperties);
            for (var i = 1; i < parsedPath.Count; i++)
            {
                var pathElement = parsedPath[i];
                if (pathElement.StartsWith(DataTreeComponent.MethodCallPointerSymbol))
                {
                    parent.AddModifier(MethodInfoFromString(pathElement));
                    // Removing the method element and stepping i back keeps the next element at
                    // the same index, so the loop still visits it.
                    parsedPath.RemoveAt(i);
                    i--;
                }
                else
                {
                    parent = new DataTreeComponent(modelPropertiesQueue.Dequeue(), parent);
                }
            }
        }

        /// <summary>
        /// Creates a non-root child; the Parent init runs last, after PropertyInfo and the name are
        /// set, and links this node into parent's child list.
        /// </summary>
        private DataTreeComponent(ModelProperty propertyInfo, DataTreeComponent parent)
        {
            PropertyInfo = propertyInfo ?? throw new ArgumentNullException(nameof(propertyInfo));
            _name = propertyInfo.Id;
            IsVirtual = propertyInfo is ModelVirtualProperty;
            Parent = parent ?? throw new ArgumentNullException(nameof(parent));
        }

        /// <summary>
        /// Copying constructor used by Clone: it sets _parent directly and skips the Parent setter
        /// checks, and Clone adds children itself.
        /// </summary>
        private DataTreeComponent(string name, bool isRoot, bool isVirtual, ModelProperty propertyInfo, DataTreeComponent parent, int depth, List<IFieldModifier> modifiers)
        {
            _name = name;
            IsRoot = isRoot;
            IsVirtual = isVirtual;
            PropertyInfo = propertyInfo;
            _parent = parent;
            Depth = depth;
            _modifiers = modifiers ?? new List<IFieldModifier>();
            _childComponents = new List<DataTreeComponent>();
        }

        public bool IsRoot { get; init; }
        public bool IsVirtual { get; init; }
        public ModelProperty PropertyInfo { get; init; }

        public string Name => _name;
        /// <summary>
        /// The root has no PropertyInfo, so its type is reported as Object.
        /// </summary>
        public PropertyType? Type => IsRoot
            ? PropertyType.Object
            : PropertyInfo.Type;

        /// <summary>
        /// Roots have no PropertyInfo and so count as non-arrays.
        /// </summary>
        public bool IsArray => PropertyInfo?.IsArray ?? false;

        /// <summary>
        /// The setter enforces that a root has no parent and a non-root has one, and it sets Depth
        /// to the parent's Depth plus one.
        /// </summary>
        public DataTreeComponent Parent
        {
            get => _parent;
            private init
            {
                if (IsRoot)
                {
                    if (value is not null) throw new InvalidOperationException(ResX.DataTreeRootCantHaveParent);
                    _parent = null;
                    return;
                }
                if (value == this) throw new InvalidOperationException(ResX.DataTreeComponentCantBeHisOwnParent);
                if (value is null) throw new InvalidOperationException(ResX.DataTreeNotRootCantBeWithoutParent);
                // Only a node with no children may receive a parent, so a built subtree cannot be
                // re-attached elsewhere.
                if (_childComponents.Any()) throw new InvalidOperationException(string.Format(ResX.AssignmentParentToDataTreeRootProhibited, value.GetStringTree(), GetStringTree()));

                _parent?._childComponents.Remove(this);

                // Caps the tree: a parent at Depth 100 or more is refused, so no node goes past
                // Depth 100.
                if (value.Depth >= 100) throw new InvalidOperationException(string.Format(ResX.DataTreeTooDeep, value.GetStringTree()));
                // Rejects linking a node that its new parent already holds by reference.
                if (value._childComponents.Contains(this, ReferenceEqualityComparer.Instance)) throw new InvalidOperationException(ResX.SupposedCycle);

                Depth = value.Depth + 1;
                _parent = value;
                _parent._childComponents.Add(this);
            }
        }

        public int Depth { get; private set; }

        public IReadOnlyList<IFieldModifier> Modifiers => _modifiers;
        public IReadOnlyList<DataTreeComponent> ChildComponents => _childComponents;

        public void AddModifier(IFieldModifier modifier)
        {
            _modifiers.Add(modifier);
        }
        
        /// <summary>
        /// ВНИМАНИЕ. Будет возвращать не null только в том случае, когда по внешней path полностью построится дерево,
        /// до последнего его элемента. Чтобы не было неожиданостей, лучше всегда использовать
        /// <br/>GetOrAddComponentIgnoreMethods(IRequisitesManager requisitesManager, string dataPath)
        /// <br/>Но она с небольшим оверхедом вычисляет путь, исключая методы, поэтому использовать если гарантирован чистый путь, не нужно.
        /// </summary>
        public static DataTreeComponent CreateAndFind(IRequisitesManager requisitesManager, string path)
        {
            // Builds a fresh tree from path and then searches it for the same path. Find returns
            // null when construction stopped early, for instance when the second element is a
            // method.
            var dtc = new DataTreeComponent(requisitesManager, path);
            return dtc.Find(path);
        }

        /// <summary>
        /// Бросает исключение, если в дереве будет обнаружена циклическая ссылка.
        /// </summary>
        public DataTreeComponent GetRootComponent()
        {
            // Walks up the Parent chain to the node marked IsRoot, remembering every node passed
            // by reference and throwing if one is reached twice.
            if (IsRoot) return this;
            var component = this;
            List<DataTreeComponent> cyclicRefs = new List<DataTreeComponent> { component };
            while (component is not null && !component.IsRoot)
            {
                component = component.Parent;

                if (cyclicRefs.Contains(component, ReferenceEqualityComparer.Instance)) throw new InvalidOperationException(Localization.Errors.SupposedCycle);
                cyclicRefs.Add(component); // Добавляет в список все элементы, которые будут пройдены до рута.
            }

            return component;
        }

        /// <summary>
        /// Compares only the root's name with the path's first element; the rest of the path is not
        /// checked.
        /// </summary>
        public bool HasSameRoot(string path) => GetRootComponent().Name == path.ParseDataPath()[0];

        /// <summary>
        /// Возвращает компонент по пути dataPath относительно root-Компонента, достраивая недостающие компоненты.
        /// <br/> $-методы в пути игнорируются.
        /// </summary>
        public DataTreeComponent GetOrAddComponentIgnoreMethods(IRequisitesManager requisitesManager, string dataPath)
        {
            return GetOrAddComponentIgnoreMethods(requisitesManager, dataPath, true);
        }
        /// <summary>
        /// applyAddPaths is false on the recursive calls made at the end, so additional paths found
        /// while building those paths are not collected.
        /// </summary>
        private DataTreeComponent GetOrAddComponentIgnoreMethods(IRequisitesManager requisitesManager, string dataPath, bool applyAddPaths)
        {
            _ = requisitesManager ?? throw new ArgumentNullException(nameof(requisitesManager));
            if (string.IsNullOrWhiteSpace(dataPath)) throw new ArgumentNullException(nameof(dataPath));

            // Methods are dropped up front, so "Report.$m.Plant" is handled exactly like
            // "Report.Plant".
            var parsedPath = dataPath.ParseDataPath().Where(pe => !pe.StartsWith(DataTreeComponent.MethodCallPointerSymbol)).ToArray();
            if (!parsedPath.Any()) // Если все части - методы, то нормально добавлять нельзя.
                throw new InvalidOperationException(Localization.Errors.DataTreeOnlyFromMethods);

            var cleanPath = string.Join(DataTreeComponent.PathDivider, parsedPath);
            if (!HasSameRoot(cleanPath)) // Строить относительно другого рута нельзя.
                throw new InvalidOperationException(string.Format(Localization.Errors.IncludingPathWithDifferentRootProhibited, GetStringTree(), dataPath));

            // Only the property list is needed here; the root already exists.
            var (_, modelProperties) = requisitesManager.GetDataPathRequisites(cleanPath);
            var component = GetRootComponent();
            
            if (parsedPath.Length == 1) // Если в пути всего одна часть - все остальное прерывается.
                return component;

            var rootName = component.Name; // Для построения дополнительных путей от рута.
            // Дополнительные пути добавляются после построения основного пути.
            var additionalPaths = new List<string>();
            var additionalVirtualPaths = new List<string>();
            var modelPropertiesQueue = new Queue<ModelProperty>(modelProperties);
            for (var i = 1; i < parsedPath.Length; i++)
            {
                var pathElement = parsedPath[i];
                // Existing children are reused by name. A property is dequeued on every step, even
                // for a reused child, so the queue stays aligned with path positions.
                var nextComponent = component.ChildComponents.SingleOrDefault(p => p.Name == pathElement);
                var currentModelProperty = modelPropertiesQueue.Dequeue();
                if (nextComponent is null)
                {
                    // A new child is created only where the tree has no node of that name.
                    nextComponent = new DataTreeComponent(currentModelProperty, component);

                    if (applyAddPaths)
                        if (currentModelProperty is ModelVirtualProperty { AdditionalPaths: var aPaths } && aPaths.NullableAny()) 
                            foreach (var includePath in aPaths)
                            {
                                // Each additional path declared on a newly created virtual
                                // property is turned into navigation paths from the root and
                                // collected without duplicates for later.
                                var paths = includePath.GetNavigationPaths(rootName, nextComponent);
                                if (paths is not null)
                                    foreach (var path in paths)
                                        if (!additionalPaths.Contains(path)) additionalPaths.Add(path);
                            }

                    // For the final element, if it or any ancestor is virtual, a second path is
                    // built in which each virtual step is replaced by its alternative field name.
                    if (i == parsedPath.Length - 1)
                    {
                        // parents runs root first and ends with the new node, since GetParents
                        // returns the nearest parent first.
                        var parents = nextComponent.GetParents().AsEnumerable().Reverse().Concat(new[] { nextComponent }).ToArray();
                        
                        if (parents.Any(dtc => dtc.IsVirtual)) // Состоит ли часть пути из виртуальных
                        {
                            var nameList = new List<string> { parents[0].Name }; // Прямо формируем относительный виртуальный путь.
                            for (var j = 1; j < parents.Length; j++)
                                if (!parents[j].IsVirtual) nameList.Add(parents[j].Name); // Если часть не виртуальная, она просто берется как справочник (относительный) 
                                else
                                {
                                    var fieldNames = ((ModelVirtualProperty)parents[j].PropertyInfo).AlterFieldNames;
                                    // Without alternative names the remaining steps cannot be
                                    // rewritten, so the path is cut at this point.
                                    if (!fieldNames.NullableAny()) break; // Без AlterFieldNames пути построить нельзя.

                                    var parent = parents[j - 1];
                                    // An entry with an empty key applies under any parent.
                                    // Otherwise the key is the parent's name for the root or the
                                    // parent property's ObjectId, and a miss cuts the path here.
                                    var relativePath = fieldNames.ContainsKey(string.Empty) ? fieldNames[string.Empty] : null;
                                    if (relativePath is null && !fieldNames.TryGetValue(parent.IsRoot ? parent.Name : parent.PropertyInfo.ObjectId, out relativePath)) // Если нет alter или в alter не указан parent
                                        break; // То такой путь рассматриватся не будет.
                                    nameList.Add(relativePath);
                                }

                            // A result of only the root name adds nothing, so at least one further
                            // step is required.
                            if (nameList.Count > 1)
                                additionalVirtualPaths.Add(string.Join(DataTreeComponent.PathDivider, nameList)); // И выглядит сам путь примерно так: отчет.завод.сотрудник.Title
                        }
                    }
                }

                component = nextComponent;
            }
            
            // Extra paths are built only after the main path is complete, so they reuse its nodes
            // instead of creating siblings with the same names.
            if (applyAddPaths)
                foreach (var path in additionalPaths)
                    GetOrAddComponentIgnoreMethods(requisitesManager, path, false);
            foreach (var virtPath in additionalVirtualPaths) // Дополнительные пути добавляются отдельно из-за того, что создание может покрыть более короткий путь.
                GetOrAddComponentIgnoreMethods(requisitesManager, virtPath, false);
                
            // Returns the node for the last element of the main path, not any node created by the
            // extra paths.
            return component;
        }

        /// <summary>
        /// Бросает исключение, если будет выявлена циклическая ссылка.
        /// </summary>
        public List<DataTreeComponent> GetParents()
        {
            // A root has no parents and yields null rather than an empty list.
            if (Parent is null) return null;

            // Filled from the nearest parent up to the root; a node met twice by reference raises
            // a cycle error.
            var parents = new List<DataTreeComponent>();
            var component = this;
            while (component.Parent is not null)
            {
                component = component.Parent;
                if (parents.Contains(component, ReferenceEqualityComparer.Instance)) throw new InvalidOperationException(Localization.Errors.SupposedCycle);
                parents.Add(component);
            }
            return parents;
        }

        /// <summary>
        /// Root first and this node last, so GetStringTree gives the same dotted form as a source
        /// path without its methods.
        /// </summary>
        public string[] GetParsedTree() =>
            GetParents()?.Select(p => p.Name).Reverse().Append(Name).ToArray() ?? new[] { Name };

        public string GetStringTree(string divider = DataTreeComponent.PathDivider) =>
            string.Join(divider, GetParsedTree());

        /// <summary>
        /// Ищет Компонент по путю targetPath относительно root-Компонента. Не принимает проверку методов.
        /// <br />Если компонент с таким путем не был найден - вернется null.
        /// <br />Если попытаться найти DataTreeComponent с другим root - вернется null.
        /// </summary>
        public DataTreeComponent Find(string dataPath)
        {
            if (string.IsNullOrWhiteSpace(dataPath)) throw new ArgumentNullException(nameof(dataPath));
            // A different root yields null instead of an exception.
            if (!HasSameRoot(dataPath)) return null;

            var parsedPath = dataPath.ParseDataPath();
            var root = GetRootComponent();
            if (parsedPath.Length == 1) return root; // Если в пути всего одна часть - root компонент и является целевым.

            var component = root;
            for (var i = 1; i < parsedPath.Length; i++)
            {
                var pathElement = parsedPath[i];
                // Method elements are skipped, so "Report.Plant.$sum.Staff" finds Report, then
                // Plant, then Staff.
                if (pathElement.StartsWith(DataTreeComponent.MethodCallPointerSymbol)) continue;
                // Пройтись по компонентам вдоль по внутренним путям, пока путь в нашем транзите не закончится.
                component = component._childComponents.SingleOrDefault(c => c.Name == pathElement);
                if (component is null) return null;
            }
            return component;
        }

        public TState Accept<TState>(IVisitor<DataTreeComponent, TState> visitor, [DisallowNull]TState state)
            where TState : DTCVisitorStateBase
        {
            ArgumentNullException.ThrowIfNull(visitor);
            ArgumentNullException.ThrowIfNull(state);

            return AcceptInner(visitor, state);
        }
        /// <summary>
        /// Pre-order: the visitor sees this node before its children, and at that moment
        /// CurrentVisitationTree holds only its ancestors.
        /// </summary>
        private TState AcceptInner<TState>(IVisitor<DataTreeComponent, TState> visitor, TState state)
            where TState : DTCVisitorStateBase
        {
            state = visitor.Visit(this, state);
            // Removing by the remembered index returns the shared list to its previous length
            // after the children are done.
            var insertionIndex = state.CurrentVisitationTree.Count;
            state.CurrentVisitationTree.Add(this);

            foreach (var childComponent in _childComponents)
                state = childComponent.Accept(visitor, state);

            state.CurrentVisitationTree.RemoveAt(insertionIndex);
            return state;
        }


        public object Clone()
        {
            // Copies one node with cloned property info and modifiers, then its children
            // recursively, each pointing at the new copy as parent.
            DataTreeComponent LocalClone(DataTreeComponent toClone, DataTreeComponent parent)
            {
                var name = toClone._name;
                var isRoot = toClone.IsRoot;
                var isVirtual = toClone.IsVirtual;
                var propertyInfo = (ModelProperty)toClone.PropertyInfo?.Clone();
                var depth = toClone.Depth;
                var modifiers = toClone.Modifiers.MixedClone()?.ToList();

                var dtc = new DataTreeComponent(name, isRoot, isVirtual, propertyInfo, parent, depth, modifiers);
                foreach (var childC in toClone._childComponents)
                    dtc._childComponents.Add(LocalClone(childC, dtc));

                return dtc;
            }

            // The whole tree is copied from the root, not just this subtree, so the copy keeps the
            // same Depth values and ancestors.
            var root = LocalClone(GetRootComponent(), null);
            var path = GetStringTree().ParseDataPath();
            if (path.Length == 1) return root;

            // The root element is dropped and the copy is walked by name to find the node that
            // matches this one.
            path = path[1..];
            var retr = root;

            foreach (var element in path)
            {
                retr = retr._childComponents?.SingleOrDefault(c => c.Name == element);
                if (retr is null) break;
            }

            return retr;
        }

        /// <summary>
        /// Consumes method elements from the front of path, or from the back when reverseOrder is
        /// set, stopping at the first non-method. It removes them from the caller's list and adds
        /// each modifier whose key the node lacks unless ignoreNew is set.
        /// </summary>
        private static void CollectAllMethodInfos(DataTreeComponent component, ref List<string> path, bool ignoreNew = false, bool reverseOrder = false)
        {
            string Current(ref List<string> path) => reverseOrder ? path.LastOrDefault() : path.FirstOrDefault();

            if (path.Count == 0 || !Current(ref path).StartsWith(MethodCallPointerSymbol)) return; // Если путь пустой или не указывает на Method.

            var next = Current(ref path);
            while (next is not null)
            {
                if ((MethodInfoFromString(next) is not { } methodInfo)) break;

                if (!component.Modifiers.Any(m => m.Key == methodInfo.Key) && !ignoreNew)
                    component.AddModifier(methodInfo);
                path.RemoveAt(reverseOrder ? path.Count - 1 : 0);
                next = Current(ref path);
            }

            // Runs only when at least one method element was present, and reverses every modifier
            // of the node, including ones added earlier.
            component._modifiers.Reverse();
        }

        /// <summary>
        /// Turns "$fmt:a,b" into a modifier named fmt with argument text "a,b", and "$upper" into
        /// upper with null arguments. A string without the leading '$' gives null.
        /// </summary>
        private static IFieldModifier MethodInfoFromString(string methodInfo)
        {
            if (!methodInfo.StartsWith(MethodCallPointerSymbol)) return null;
            var indexOfStart = methodInfo.IndexOf(MethodArgsStartSymbol);
            var methodName = methodInfo[1..(indexOfStart == -1 ? methodInfo.Length : indexOfStart)];

            return indexOfStart != -1
                ? new MethodFieldModifier(methodName, methodInfo[(indexOfStart + 1)..])
                : new MethodFieldModifier(methodName, null);
        }

        public static bool operator ==(DataTreeComponent x, DataTreeComponent y)
        {
            // Two nulls are equal and null never equals an instance; otherwise Equals decides.
            return x is null ? y is null : x.Equals(y);
        }
        public static bool operator !=(DataTreeComponent x, DataTreeComponent y) => !(x == y);

        /// <summary>
        /// Counts already declared variables whose component has the same name and parent name. For
        /// parent Order, name Date and two such variables the result is "OrderDate_2"; a root gives
        /// "Report_0".
        /// </summary>
        public string BuildUniqueName(IParseVariable[] declared)
        {
            var count = declared?.Count(v => v.Field is DataTreeComponent dtc && dtc.Parent?.Name == Parent?.Name && dtc.Name == Name) ?? 0;
            return Parent is not null ? $"{Parent.Name}{Name}_{count}" : $"{Name}_{count}";
        }

        /// <summary>
        /// Функция для сравнения DTC без учета коллекций для [columns].
        /// </summary>
        public bool BondEqual(IFieldPointer field) => this == field || field is DataTreeComponent dtc && Equals(dtc);

        /// <summary>
        /// Also requires both modifier lists to be empty or null, or both non-empty and equal in
        /// order.
        /// </summary>
        public bool StrictEqual(IFieldPointer field) =>
            BondEqual(field) && (!Modifiers.NullableAny() && !field.Modifiers.NullableAny() || Modifiers.NullableAny() && field.Modifiers.NullableAny() && Modifiers.SequenceEqual(field.Modifiers));

        /// <summary>
        /// Because obj is typed object, the first test is reference identity; after it, two nodes
        /// match when their dotted paths and property types agree.
        /// </summary>
        public override bool Equals(object obj) =>
            this == obj || obj is DataTreeComponent dtc && GetStringTree() == dtc.GetStringTree() && Type == dtc.Type;

        /// <summary>
        /// Built from the same path and type that Equals compares, so equal nodes hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            return GetStringTree().GetHashCode() ^ Type.GetHashCode();
        }

        /// <summary>
        /// Path syntax: elements are split by '.', method elements start with '$', and ':'
        /// separates a method name from its argument text.
        /// </summary>
        public const string PathDivider = ".";
        public const char MethodCallPointerSymbol = '$';
        public const char MethodArgsStartSymbol = ':';
        public const char MethodArgsDividerSymbol = ',';
    }

    /// <summary>
    /// Предоставляет состояние для использования в Visitor-ах.
    /// </summary>
    public abstract class DTCVisitorStateBase
    {
        /// <summary>
        /// Список, где хранится путь, по которому в данный момент проходит visitor.
        /// </summary>
        public List<DataTreeComponent> CurrentVisitationTree { get; } = new();
    }

    /// <summary>
    /// Предоставляет состояние списка.
    /// </summary>
    public class DTCVisitorStateList<TListItem> : DTCVisitorStateBase
    {
        /// <summary>
        /// Список element-ов результата.
        /// </summary>
        public List<TListItem> ResultList { get; } = new();
    }
}
