/*
 * Declares async saving, deleting and loading of QueryModel objects, with loading returning an
 * enumerable.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Garvazo.Components.Querying;

public interface IQuerySaveService
{
    Task SaveQueryAsync(QueryModel query);
    Task DeleteQueryAsync(QueryModel query);
    Task<IEnumerable<QueryModel>> LoadQueriesAsync();
}
