/*
 * Wraps a Transaction to give reports read-only access to its Id, the Id as a string, Name and
 * Quantity. Each getter reads the wrapped object on every access, so a null transaction fails only
 * when a property is read.
 */
using System;
using NormeRa.PelviVan.Data;

namespace NormeRa.Reporting.Proxies
{
    public class TransactionProxy 
    {
        private readonly Transaction _transaction;

        public TransactionProxy(Transaction transaction)
        {
            _transaction = transaction;
        }


        public Guid Id
        {
            get { return _transaction.Id; }
        }
        
        public string IdAsString
        {
            get { return _transaction.Id.ToString(); }
        }

        public string Name
        {
            get { return  _transaction.Name; }
        }

        public short Quantity
        {
            get { return _transaction.Quantity; }
        }
    }
}
