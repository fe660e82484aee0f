/*
 * Contract for customer storage: lookup by id or by search values, update, delete, anonymising,
 * state changes, bulk import and a search by NIP.
 */
using System.Collections.Generic;
using Ellenia.Core.Services.Model.Customers;

namespace Ellenia.Core.Services.Model
{
	public interface ICoreCustomerService : IDataLoaderService
    {
		int UpdateCustomer(Customer item);
		
		int GetGiodoId(int customerId);
		
		Customer GetCustomer(int customerId);
		
		/// <summary>
		/// Two search overloads: one takes name, PESEL and document number, the other takes a name
		/// and one identifier. Both return matching ids rather than customers.
		/// </summary>
		IList<int> GetCustomerIds(string name, string pesel, string docNumber);
		
		IList<int> GetCustomerIds(string name, string identifier);
		
		void DeleteCustomer(int customerId);
		
        void AnonimizeCustomer(int customerId);
		
		bool CanDeleteCustomer(int customerId);
		
		bool ExistAnotherCustomerWithNumber(int customerId, string nip, string pesel);
		
        void ChangeCustomerState(int customerId, int status);
		
		void ImportData(IList<Customer> data);
		
		Customer BIRSearchCustomer(string nip);
    }
}
