/*
 * Keeps placeholder values per user in memory, keyed first by user name and then by normalized
 * placeholder address, and converts them to and from flat persistence records. A read falls back
 * to the placeholder's default value and stores it, and a write overwrites. Load replaces all
 * values and Save takes a snapshot of all of them. Access goes through locks on the outer
 * dictionary and on each user's dictionary; when both are held, the outer one is taken first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BrideVik.EndPointAccessAdapter.Interfaces;

namespace BrideVik.EndPointAccessAdapter.Sql
{
    /// <summary>
    /// Result of a placeholder lookup: either a value with IsSucceeded true, or an error text with
    /// a null value.
    /// </summary>
    public sealed class PlaceHolderValue
    {
        private PlaceHolderValue(string value, string errorText, bool isSucceeded)
        {
            Value = value;
            ErrorText = errorText;
            IsSucceeded = isSucceeded;
        }

        public static PlaceHolderValue CreateError(string errorText)
        {
            return new PlaceHolderValue(null, errorText, false);
        }

        /// <summary>
        /// Success constructor; ErrorText stays null, and a null value still counts as a success.
        /// </summary>
        public PlaceHolderValue(string value)
        {
            IsSucceeded = true;
            Value = value;
        }

        public bool IsSucceeded { get; }

        public string ErrorText { get; }

        public string Value { get; }
    }

    public sealed class PlaceHolderValueStorage
    {
        /// <summary>
        /// The outer key is the user name and the inner key the normalized placeholder address. A
        /// user's inner dictionary is created on first access and is removed only when Load clears
        /// everything.
        /// </summary>
        private readonly Dictionary<string, Dictionary<string, string>> m_CachedUserPlaceHolderValues;

        public PlaceHolderValueStorage()
        {
            m_CachedUserPlaceHolderValues = new Dictionary<string, Dictionary<string, string>>();
        }

        /// <summary>
        /// Clears all users first, so a null or empty array leaves the storage empty. Each record
        /// is then replayed through SetPlaceHolderValue, which skips a record with an empty name
        /// without reporting it.
        /// </summary>
        public void Load(EndPointAccessSessionPersistenceValue[] namedValues)
        {
            lock (this)
            {
                lock (m_CachedUserPlaceHolderValues)
                {
                    m_CachedUserPlaceHolderValues.Clear();
                }
                if (namedValues == null) { return; }
                foreach (var namedValue in namedValues)
                {
                    LoadParameterValue(namedValue);
                }
            }
        }

        /// <summary>
        /// Turns every user and placeholder pair into one record. The outer lock is held for the
        /// whole walk, so no user can be added during it. Defaults stored by earlier reads are
        /// included.
        /// </summary>
        public EndPointAccessSessionPersistenceValue[] Save()
        {
            lock (this)
            {
                var resultList = new List<EndPointAccessSessionPersistenceValue>();
                lock (m_CachedUserPlaceHolderValues)
                {
                    foreach (var userEntry in m_CachedUserPlaceHolderValues)
                    {
                        var userName = userEntry.Key;
                        var storage = userEntry.Value;

                        lock (storage)
                        {
                            foreach (var placeHolderEntry in storage)
                            {
                                var placeHolderNormalizedAddress = placeHolderEntry.Key;
                                var placeHolderValue = placeHolderEntry.Value;
                                var value = CreatePersistenceParameter(userName, placeHolderNormalizedAddress, placeHolderValue);
                                if (value != null)
                                {
                                    resultList.Add(value);
                                }
                            }
                        }
                    }
                }
                return resultList.ToArray();
            }
        }

        /// <summary>
        /// The first read stores the placeholder's default value for that user, so later reads and
        /// Save return it even if nothing was ever set. The address info must be a
        /// PlaceHolderAddressInfo or the cast throws, and its NormalizedAddress, which is set only
        /// for a valid address, is the key.
        /// </summary>
        public PlaceHolderValue GetPlaceHolderValue(AddressInfo addressInfo, string user)
        {
            var placeHolderAddressInfo = (PlaceHolderAddressInfo)addressInfo;
            var placeHolderValuesOfUser = GetUserPlaceHolderValues(user);
            string value;
            lock (placeHolderValuesOfUser)
            {
                if (!placeHolderValuesOfUser.TryGetValue(placeHolderAddressInfo.NormalizedAddress, out value))
                {
                    value = placeHolderAddressInfo.DefaultValue;
                    placeHolderValuesOfUser.Add(placeHolderAddressInfo.NormalizedAddress, value);
                }
            }
            return new PlaceHolderValue(value);
        }

        public bool SetPlaceHolderValue(AddressInfo addressInfo, string user, string newValue)
        {
            var placeHolderAddressInfo = (PlaceHolderAddressInfo)addressInfo;
            return SetPlaceHolderValue(placeHolderAddressInfo.NormalizedAddress, user, newValue);
        }

        /// <summary>
        /// Leaves the stored values alone. For the current-user placeholder the value is the user
        /// name passed in; any other name gives an error value.
        /// </summary>
        public static PlaceHolderValue GetSystemPlaceHolderValue(string placeHolderName, string user)
        {
            if (placeHolderName.ToLowerInvariant().Trim() == PlaceHolderAddressInfo.CurrentUserPlaceHolderName)
            {
                return new PlaceHolderValue(user);
            }
            return PlaceHolderValue.CreateError("Unknown system placeholder");
        }

        /// <summary>
        /// Returns false and stores nothing when the address is null or empty, as for an invalid
        /// placeholder; otherwise the value replaces any earlier one.
        /// </summary>
        private bool SetPlaceHolderValue(string normalizedAddress, string user, string newValue)
        {
            if (string.IsNullOrEmpty(normalizedAddress)) { return false; }
            var placeHolderValuesOfUser = GetUserPlaceHolderValues(user);
            lock (placeHolderValuesOfUser)
            {
                placeHolderValuesOfUser[normalizedAddress] = newValue;
            }
            return true;
        }

        /// <summary>
        /// Creating the user's dictionary inside the outer lock keeps two threads from adding the
        /// same user; the caller then locks the returned dictionary itself. A null user throws from
        /// the dictionary.
        /// </summary>
        private Dictionary<string, string> GetUserPlaceHolderValues(string user)
        {
            Dictionary<string, string> placeHolderValuesOfUser;
            lock (m_CachedUserPlaceHolderValues)
            {
                if (!m_CachedUserPlaceHolderValues.TryGetValue(user, out placeHolderValuesOfUser))
                {
                    placeHolderValuesOfUser = new Dictionary<string, string>();
                    m_CachedUserPlaceHolderValues.Add(user, placeHolderValuesOfUser);
                }
            }
            return placeHolderValuesOfUser;
        }

        private void LoadParameterValue(EndPointAccessSessionPersistenceValue namedValue)
        {
            SetPlaceHolderValue(namedValue.Name, namedValue.User, namedValue.Value);
        }

        private EndPointAccessSessionPersistenceValue CreatePersistenceParameter(string userName, string placeHolderNormalizedAddress, string placeHolderValue)
        {
            return new EndPointAccessSessionPersistenceValue
            {
                User = userName,
                Name = placeHolderNormalizedAddress,
                Value = placeHolderValue
            };
        }
    }
}
