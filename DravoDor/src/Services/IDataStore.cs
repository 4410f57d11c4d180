/*
 * Declares a generic asynchronous store keyed by string id, with boolean results for add, update
 * and delete, plus optionally refreshed listing.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using DravoDor.Models;

namespace DravoDor.Services
{
	public interface IDataStore<T>
	{
		Task<bool> AddItemAsync(T item);
		Task<bool> UpdateItemAsync(T item);
		Task<bool> DeleteItemAsync(string id);
		Task<T> GetItemAsync(string id);
		Task<IEnumerable<T>> GetItemsAsync(bool forceRefresh = false);
	}
}
