/*
 * Holds one account's providers in an array that SetProviders replaces whole. The int indexer
 * reads by position; the ProviderType indexer and Get return the first non-null provider of that
 * type.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Symeza.Sync
{
    /// <summary>
    /// The providers of one account, by index or by type; disposing it disposes them.
    /// </summary>
    public class DataProvidersContainer : IEnumerable<IDataProvider>, IDisposable
    {
        /// <summary>
        /// An empty array lets enumeration, Get and Dispose work before SetProviders is called.
        /// </summary>
        private IDataProvider[] _Providers = new IDataProvider[0];

        public void SetProviders(IDataProvider[] providers)
        {
            // The array is kept as given, so its slots may hold nulls.
            _Providers = providers;
        }

        public IDataProvider this[int index]
        {
            get { return _Providers[index]; }
        }

        public IDataProvider this[ProviderType type]
        {
            get { return Get(type); }
        }

        public IDataProvider Get(ProviderType type)
        {
            // Null slots are skipped; returns null when no provider has that type.
            return _Providers.FirstOrDefault(p => p != null && p.Type == type);
        }

        public IEnumerator<IDataProvider> GetEnumerator()
        {
            return ((IEnumerable<IDataProvider>)_Providers).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public void Dispose()
        {
            foreach (var provider in _Providers)
            {
                // Null slots are skipped.
                provider?.Dispose();
            }
        }
    }
}
