/*
 * Lets an adapter state whether it supports an endpoint address.
 */
namespace BrideVik.EndPointAccessAdapter.Interfaces {
	public interface IEndPointAddressUsage {
		bool IsAddressSupported { get; }
	}
}
