/*
 * Extends the read-data-tables, read-values and write-values requests with an optional endpoint
 * user and password, so they can carry credentials as IAuthentificationData. Each class is marked
 * Serializable and DataContract, and the DataMember attributes make both credential properties
 * part of the data contract.
 */
using System;
using BrideVik.EndPointAccessAdapter.Interfaces;


namespace BrideVik.EndPointAccessAdapter.StandardWebHttp
{
	#region AuthenticatedEndPointReadDataTablesRequest

	[Serializable]
	[System.Runtime.Serialization.DataContract]
	public class AuthenticatedEndPointReadDataTablesRequest : EndPointReadDataTablesRequest, IAuthentificationData
	{
        /// <summary>
        /// Both properties are nullable and settable, so a request without credentials leaves them
        /// null.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
		public string? EndPointUser { get; set; }

        [System.Runtime.Serialization.DataMember]
		public string? EndPointPassword { get; set; }
    }

    #endregion

    #region AuthenticatedEndPointReadValuesRequest

    [Serializable]
	[System.Runtime.Serialization.DataContract]
	public class AuthenticatedEndPointReadValuesRequest : EndPointReadValuesRequest, IAuthentificationData
	{
		[System.Runtime.Serialization.DataMember]
		public string? EndPointUser { get; set; }

		[System.Runtime.Serialization.DataMember]
		public string? EndPointPassword { get; set; }
    }

    #endregion

    #region AuthenticatedEndPointWriteValuesRequest, IAuthentificationData

    [Serializable]
	[System.Runtime.Serialization.DataContract]
	public class AuthenticatedEndPointWriteValuesRequest : EndPointWriteValuesRequest, IAuthentificationData
	{
		[System.Runtime.Serialization.DataMember]
		public string? EndPointUser { get; set; }

		[System.Runtime.Serialization.DataMember]
		public string? EndPointPassword { get; set; }
    }

    #endregion
}
