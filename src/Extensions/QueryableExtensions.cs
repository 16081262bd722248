/*
 * Runs a storage query asynchronously through reflection. ToArrayAsync and FirstOrDefaultAsync
 * each pass their own name to ExecuteQueryMethodAsync. That method finds the same-named generic
 * method on QueryableExtension and closes it over the entity interface type. It invokes the method
 * with a QueryContext built from the middleware context, awaits the returned task and hands back
 * its Result, which each caller casts to its own return type.
 */
using System.Linq;
using Briraria.Platform.AppCache.Extensions;
using Briraria.Platform.Storage;
using Briraria.Platform.Storage.Middleware;
using System.Reflection;
using System.Threading.Tasks;
using System;
using System.Collections;

namespace Briraria.Platform.PrintService.Extensions;

public static class QueryableExtensions
{
    public static async Task<IKeyedEntity[]> ToArrayAsync(this IQueryable<IKeyedEntity> source, IServiceProvider serviceProvider, IMiddlewareContext context) 
        => ((IEnumerable)await ExecuteQueryMethodAsync(source, serviceProvider, context, nameof(ToArrayAsync))).Cast<IKeyedEntity>().ToArray();

    public static async Task<IKeyedEntity> FirstOrDefaultAsync(this IQueryable<IKeyedEntity> source, IServiceProvider serviceProvider, IMiddlewareContext context) 
        => (IKeyedEntity)await ExecuteQueryMethodAsync(source, serviceProvider, context, nameof(FirstOrDefaultAsync));

    private static async Task<object> ExecuteQueryMethodAsync(IQueryable<IKeyedEntity> source, IServiceProvider serviceProvider, IMiddlewareContext context, string queryMethodName)
    {
        // A concrete element type is replaced by its data-context main interface, so that the
        // method and QueryContext are closed over an interface type.
        var interfaceType = source.ElementType.IsInterface ? source.ElementType : source.ElementType.GetDataContextMainInterface();
        var queryContext = Activator.CreateInstance(typeof(QueryContext<>).MakeGenericType(interfaceType), context);
        // The lookup matches a method with exactly one generic parameter T and the parameters
        // (IQueryable<T>, IServiceProvider, QueryContext<T>), so the name alone does not pick the
        // overload.
        var methodOpen = typeof(QueryableExtension).GetMethod(queryMethodName, 1, [typeof(IQueryable<>).MakeGenericType(Type.MakeGenericMethodParameter(0)), typeof(IServiceProvider), typeof(QueryContext<>).MakeGenericType(Type.MakeGenericMethodParameter(0))]);
        var method = methodOpen.MakeGenericMethod(interfaceType);

        var task = (Task)method.Invoke(null, [source, serviceProvider, queryContext]);
        await task;

        // The task's Task<T> type is known only at run time, so Result is read through reflection;
        // the await above has already completed the task.
        return task.GetType().GetProperty("Result").GetValue(task);
    }
}
