/*
 * Holds one CompanyProfileInfo, either built from a file path through
 * CompanyProfileReader.ReadCompanyProfile or passed in directly, and exposes it read-only once
 * constructed.
 */
using System;

namespace BrideVik.Web.Interfaces
{
    public sealed class CompanyProfileProvider
    {
        public const string CompanyProfileFileName = "CompanyProfile.xml";

        private readonly CompanyProfileInfo m_CompanyProfileInfo;

        /// <summary>
        /// Chains to the other constructor, so a null result from the reader also raises
        /// ArgumentNullException.
        /// </summary>
        public CompanyProfileProvider(string filePath) :
                this(
                    CompanyProfileReader.ReadCompanyProfile(filePath))
        {
        }

        public CompanyProfileProvider(CompanyProfileInfo companyProfileInfo)
        {
            // Null is rejected at construction, so CompanyProfile never returns null.
            m_CompanyProfileInfo = companyProfileInfo
                ?? throw new ArgumentNullException(nameof(companyProfileInfo));
        }

        public CompanyProfileInfo CompanyProfile
        {
            get
            {
                return m_CompanyProfileInfo;
            }
        }
    }
}
