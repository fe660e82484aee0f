/*
 * IDataLoaderService gives out an IDataViewLoader for a given Type. The loader keeps sort and
 * filter settings, which the Get methods return, and answers count, paged-item and single-item
 * queries for its data type.
 */
using System;
using System.Collections.Generic;
using Ellenia.Core.Services.Model.Criteria;

namespace Ellenia.Core.Services.Model
{
	public interface IDataLoaderService
	{
		IDataViewLoader GetDataLoader(Type type);
	}

	/// <summary>
	/// Each SetSort and SetFilter has a single-item overload and a list overload.
	/// </summary>
	public interface IDataViewLoader
    {
		void SetDataType(Type type);
		
		int GetDataCount();
		
        IList<T> GetDataItems<T>() where T : class;
		
        IList<T> GetDataItems<T>(int start, int end) where T : class;
		
        T GetDataItem<T>(int id) where T : class;
		
        void SetSort(Order column);
		
		void SetSort(IList<Order> columns);
		
		IList<Order> GetSort();
		
        void SetFilter(ICriterion filter);
		
		void SetFilter(IList<ICriterion> filters);
        
		IList<ICriterion> GetFilter();
    }
}
