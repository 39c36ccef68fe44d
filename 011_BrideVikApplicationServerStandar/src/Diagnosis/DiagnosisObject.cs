/*
 * Models one node of the diagnosis tree: a small list of properties, each found by its integer id
 * through a linear search, and a dictionary of child nodes that are created on demand. Properties
 * are guarded by a lock on the list and children by a lock on the node, so the two can be used at
 * the same time by different threads. Readers get copied data objects and arrays rather than the
 * live property instances. Clear drops everything except an endpoint's current connection state
 * property, which the error check in the extensions reads.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace BrideVik.ApplicationServer.Standard.Diagnosis
{
    [DebuggerDisplay("{ToString()}")]
    internal sealed class DiagnosisObject: IDiagnosisObject
    {
        private readonly List<DiagnosisProperty> m_ObjectProperties;
        /// <summary>
        /// Stays null until GetChild first runs; the other members treat null as having no
        /// children.
        /// </summary>
        private Dictionary<DiagnosisObjectId, DiagnosisObject> m_ChildrenEntityObjects;

        public DiagnosisObjectId Id { get; }

        public DiagnosisObject(DiagnosisObjectId id)
        {
            Id = id;

            // Initial capacity of 4; the list grows if more ids are set.
            m_ObjectProperties = new List<DiagnosisProperty>(4);
        }

        public void Clear()
        {
            lock (m_ObjectProperties)
            {
                // For endpoints the current connection state property instance is kept, along with
                // its value and timestamp, so an endpoint still reports its connection error after
                // Clear.
                if (Id.ObjectType == DiagnosisObjectType.EndPoint)
                {
                    var endPointState = m_ObjectProperties?.FirstOrDefault(a => a.PropertyId == (int)EndPointPropertyIdType.CurrentConnectionState);
                    m_ObjectProperties?.Clear();
                    if (endPointState != null)
                    {
                        m_ObjectProperties.Add(endPointState);
                    }
                }
                else
                {
                    m_ObjectProperties.Clear();
                }
            }

            // Children are cleared under a separate lock, so the two clears are not one step; a
            // reader in between can see no properties while the children are still present.
            lock (this)
            {
                m_ChildrenEntityObjects?.Clear();
            }
        }

        public void SetPropertyValue(int propertyId, DateTime modifiedOn, object value)
        {
            DiagnosisProperty entityProperty;
            // Find-or-create under the list lock keeps one property per id, and the value is then
            // written under the property's own lock after the list lock is released.
            lock (m_ObjectProperties)
            {
                entityProperty = m_ObjectProperties.FirstOrDefault(a => a.PropertyId == propertyId);
                if (entityProperty == null)
                {
                    entityProperty = new DiagnosisProperty(this, propertyId);
                    m_ObjectProperties.Add(entityProperty);
                }
            }

            entityProperty.SetProperty(modifiedOn, value);
        }

        public object GetPropertyValueOrNull(int propertyId)
        {
            lock (m_ObjectProperties)
            {
                return m_ObjectProperties.FirstOrDefault(a => a.PropertyId == propertyId)?.Value;
            }
        }

        public IDiagnosisProperty GetPropertyOrNull(int propertyId)
        {
            lock (m_ObjectProperties)
            {
                // Returns a copied data object, or null when no property has this id.
                return m_ObjectProperties.FirstOrDefault(a => a.PropertyId == propertyId)?.ToDiagnosisMessageData();
            }
        }

        public IEnumerable<IDiagnosisProperty> GetProperties()
        {
            lock (m_ObjectProperties)
            {
                return m_ObjectProperties.Select(a => a.ToDiagnosisMessageData()).ToArray();
            }
        }

        /// <summary>
        /// Returns a copy of the Values collection taken under the lock, so enumerating it does not
        /// see concurrent changes.
        /// </summary>
        public IEnumerable<IDiagnosisObject> GetChildren()
        {
            lock (this)
            {
                if (m_ChildrenEntityObjects == null)
                {
                    return new IDiagnosisObject[0];
                }

                return m_ChildrenEntityObjects.Values.ToArray();
            }
        }

        public bool HasChildren
        {
            get
            {
                lock (this)
                {
                    // When the dictionary is null, the lifted comparison null > 0 yields false.
                    return m_ChildrenEntityObjects?.Count > 0;
                }
            }
        }

        /// <summary>
        /// Returns the existing child or creates and stores a new one, and creates the dictionary
        /// itself on the first call, so this never returns null.
        /// </summary>
        public IDiagnosisObject GetChild(DiagnosisObjectId childId)
        {
            lock (this)
            {
                if (m_ChildrenEntityObjects == null)
                {
                    m_ChildrenEntityObjects = new Dictionary<DiagnosisObjectId, DiagnosisObject>();
                }

                if (!m_ChildrenEntityObjects.TryGetValue(childId, out var entityObject))
                {
                    entityObject = new DiagnosisObject(childId);

                    m_ChildrenEntityObjects.Add(childId, entityObject);
                }

                return entityObject;
            }
        }

        public override string ToString()
        {
            lock (m_ObjectProperties)
            {
                return $"{nameof(DiagnosisObject)}: {Id.ObjectName} ({Id.ObjectType}): {m_ObjectProperties.Count} properties";
            }
        }
    }
}
