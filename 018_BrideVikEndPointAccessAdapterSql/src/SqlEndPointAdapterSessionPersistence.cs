/*
 * Adapts a PlaceHolderValueStorage to the session persistence interface, passing Save and Load
 * straight through to the storage. The storage is required at construction and kept for the
 * object's lifetime. Each Save therefore returns whatever values the storage holds at that moment.
 */
using System;
using BrideVik.EndPointAccessAdapter.Interfaces;

namespace BrideVik.EndPointAccessAdapter.Sql
{
    public sealed class SqlEndPointAdapterSessionPersistence : IEndPointAccessSessionPersistence
    {
        private readonly PlaceHolderValueStorage m_PlaceHolderValueStorage;

        public SqlEndPointAdapterSessionPersistence(PlaceHolderValueStorage placeHolderValueStorage)
        {
            if (placeHolderValueStorage == null)
            {
                throw new ArgumentNullException(nameof(placeHolderValueStorage));
            }
            m_PlaceHolderValueStorage = placeHolderValueStorage;
        }

        #region IEndPointAccessSessionPersistence Members

        public EndPointAccessSessionPersistenceValue[] Save()
        {
            return m_PlaceHolderValueStorage.Save();
        }

        public void Load(EndPointAccessSessionPersistenceValue[] savedData)
        {
            m_PlaceHolderValueStorage.Load(savedData);
        }

        #endregion IEndPointAccessSessionPersistence Members
    }
}
