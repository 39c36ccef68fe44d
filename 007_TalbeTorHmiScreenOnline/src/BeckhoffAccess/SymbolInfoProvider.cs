/*
 * Resolves dotted variable names, with [index] array notation, to TwinCAT ADS symbols and caches
 * the resulting SymbolInfo objects. The constructor asks the ADS client for the symbol list once
 * and keeps only the symbols whose name starts with the root symbol name. The indexer and
 * EnsureSymbolLoaded both go through GetSymbolInfo. It splits the name into lowercase parts, puts
 * the root name in front, and hands them to a recursive resolver. The resolver walks the symbol
 * tree, matches parts against symbol short names, turns array indexes into byte offsets and
 * descends into sub-symbols. Each outcome is cached under the lowercased name, including failed
 * lookups stored as null.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using TwinCAT.Ads;
using TalbeTor.HmiScreen.Online.Communication;

namespace TalbeTor.HmiScreen.Online.BeckhoffAccess
{
	/// <summary>
	/// Symbol info provider
	/// </summary>
	public class SymbolInfoProvider
	{
		/// <summary>
		/// Keyed by lowercased variable name. A value is null when resolving that name failed, so
		/// the failure is cached and the name is not resolved again.
		/// </summary>
		private readonly Dictionary<string, SymbolInfo> m_SymbolInfos;
		/// <summary>
		/// Starting set for every lookup. An empty root name keeps every loaded symbol.
		/// </summary>
		private readonly List<TcAdsSymbolInfo> m_AdsRootSymbolInfos;
		private readonly string m_RootSymbolName;

		/// <summary>
		/// Ctor
		/// </summary>
		/// <param name="adsClient"></param>
		/// <param name="rootSymbolName">Root symbol name</param>
		public SymbolInfoProvider(TcAdsClient adsClient, string rootSymbolName)
		{
			m_SymbolInfos = new Dictionary<string, SymbolInfo>();
			

			m_AdsRootSymbolInfos = new List<TcAdsSymbolInfo>();
			m_RootSymbolName = rootSymbolName;
			var symbLoader = adsClient.CreateSymbolInfoLoader();
			var allSymbols = symbLoader.GetSymbols(true);
			foreach (TcAdsSymbolInfo s in allSymbols)
			{
				bool keep = true;
				if (!String.IsNullOrEmpty(rootSymbolName))
				{
					// Case-insensitive prefix test, so root "MAIN" keeps both "main.x" and
					// "MAINX".
					keep = s.Name.StartsWith(rootSymbolName, StringComparison.InvariantCultureIgnoreCase);
				}
				if (keep)
				{
					m_AdsRootSymbolInfos.Add(s);
				}
			}


		} // SymbolInfoProvider

		/// <summary>
		/// Indexer
		/// </summary>
		/// <param name="onlineValueDescription"></param>
		/// <returns></returns>
		public SymbolInfo this[OnlineValueDescription onlineValueDescription]
		{
			get
			{
				if (onlineValueDescription == null)
					throw new ArgumentNullException("onlineValueDescription");

				return GetSymbolInfo(onlineValueDescription);
			} // get
		} // this

		/// <summary>
		/// Ensures symbol loaded
		/// </summary>
		/// <param name="onlineValueDescription"></param>
		/// <returns></returns>
		public SymbolInfo EnsureSymbolLoaded(OnlineValueDescription onlineValueDescription)
		{
			if (onlineValueDescription == null)
				throw new ArgumentNullException("onlineValueDescription");

			// do not request the symbol info step for virtual variables
			string isVirtual;
			// bool.Parse throws for any value other than "true" or "false" (any casing), so a
			// malformed isVirtual parameter raises instead of being ignored.
			if (onlineValueDescription.CustomParameters != null && onlineValueDescription.CustomParameters.TryGetValue("isVirtual", out isVirtual) == true && bool.Parse(isVirtual) == true)
				return null;

			return GetSymbolInfo(onlineValueDescription);
		} // EnsureSymbolLoaded

		private SymbolInfo GetSymbolInfo(OnlineValueDescription onlineValueDescription)
		{
			// Locks the instance so the cache check and the later Add stay atomic; without it two
			// threads could both miss and the second Add would throw on the duplicate key.
			lock (this)
			{
				// Lowercasing makes "Main.X" and "main.x" share one cache entry.
				var key = onlineValueDescription.Name.ToLowerInvariant();
				SymbolInfo symbolInfo;
				if (m_SymbolInfos.TryGetValue(key, out symbolInfo) == false)
				{
					var parts = GetParts(onlineValueDescription.Name);

					// for the RootSymbolName: This parameter is not mandatory and will be interpreted the same as an empty string "".
					// So: check if null or empty and then not add it or do not process this symbol at all.
					if (!String.IsNullOrEmpty(m_RootSymbolName))
					{
						// With root "Lib" and name "Motor[2].Speed", parts become lib, motor, 2,
						// speed.
						parts.Insert(0, m_RootSymbolName.ToLowerInvariant());
					}
					// Any failure, such as a missing symbol, a bad index or a type or size
					// mismatch in the SymbolInfo constructor, leaves symbolInfo null and callers
					// receive null.
					try
					{
						AdsAddressInfo adsAdressInfo = null;
						adsAdressInfo = GetSymbolInfo(onlineValueDescription.Name, m_AdsRootSymbolInfos, parts);
						symbolInfo = new SymbolInfo(adsAdressInfo.Symbol, adsAdressInfo.OffsetInBytes, onlineValueDescription);
					}
					catch (Exception)
					{
					}

					m_SymbolInfos.Add(key, symbolInfo);
				} // if

				return symbolInfo;
			}
		} // GetSymbolInfo

		class AdsAddressInfo
		{
			public AdsAddressInfo(TcAdsSymbolInfo symbol, int? offsetInBytes)
			{
				Symbol = symbol;
				OffsetInBytes = offsetInBytes;
			}

			public TcAdsSymbolInfo Symbol { get; private set; }

			public int? OffsetInBytes { get; private set; }
		}

		/// <summary>
		/// Takes the first symbol whose dot-split short name is a prefix of parts. The first match
		/// in enumeration order wins, not the longest one.
		/// </summary>
		private static AdsAddressInfo GetSymbolInfo(string originalNameForDebugging, IEnumerable<TcAdsSymbolInfo> symbols, List<string> parts)
		{
			if (symbols == null)
				throw new ArgumentNullException("symbols");

			if (parts == null)
				throw new ArgumentNullException("parts");

			TcAdsSymbolInfo sub = null;
			var nPartsForSymbol = 0;
			foreach (var symbol in symbols)
			{
				var normalized = symbol.ShortName;
				if (normalized != null)
					normalized = normalized.ToLowerInvariant();
				else
					normalized = "";

				var symbolStringParts = normalized.Split('.');
				
				// A symbol with more dot parts than remain in the name cannot match.
				if (symbolStringParts.Length <= parts.Count) // minimum part count
				{
					var found = true;
					for (int j = 0; j < symbolStringParts.Length; j++)
					{
						if (symbolStringParts[j] != parts[j])
						{
							found = false;
							break;
						} // if
					} // for

					if (found == true)
					{
						nPartsForSymbol = symbolStringParts.Length;
						sub = symbol;
						break;
					} // if
				} // if
			} // foreach

			if (sub == null)
				throw new NotSupportedException(originalNameForDebugging + ": Can't find part " + parts[0]);
			
			// All parts consumed means the whole symbol is addressed with no offset.
			if (parts.Count == nPartsForSymbol)
				return new AdsAddressInfo(sub, null);

			int index;
			// A numeric part right after the matched symbol is read as an array index.
			if (nPartsForSymbol < parts.Count && int.TryParse(parts[nPartsForSymbol], NumberStyles.Any, CultureInfo.InvariantCulture, out index) == true) // array...
			{
				// array index
				uint lowerIndex;
				uint upperIndex;
				GetArrayBounds(sub, out lowerIndex, out upperIndex);
				if (index < lowerIndex || index > upperIndex)
					throw new NotSupportedException(originalNameForDebugging + ": index out of range (" + lowerIndex.ToString(CultureInfo.InvariantCulture) + ", " + upperIndex.ToString(CultureInfo.InvariantCulture));

				// Element size is the total size divided by the element count. For bounds 1..10
				// and size 40, each element is 4 bytes, and index 3 gives offset (3-1)*4 = 8.
				var sizeToSkip = sub.Size / (int)(upperIndex - lowerIndex + 1);

				if (sub.Datatype != AdsDatatypeId.ADST_BIGTYPE)
				{
					return new AdsAddressInfo(sub, (index - (int)lowerIndex) * sizeToSkip);
				}
				else // Aray of Struct so we must find the right subsymbol
				{
					// The index is the last part, so one whole struct element is addressed by its
					// offset.
					if (nPartsForSymbol + 1 == parts.Count) // last element: use the complete array
					{
						return new AdsAddressInfo(sub, (index - (int)lowerIndex) * sizeToSkip);
					}
					else // need the substructure info
					{
						// Picks the element's sub-symbol by zero-based position, then resolves the
						// parts after the index against that element's members.
						var structSub = sub.SubSymbols[(int)(index - lowerIndex)];

						return GetSymbolInfo(originalNameForDebugging, structSub.SubSymbols.Cast<TcAdsSymbolInfo>(), parts.Skip(nPartsForSymbol + 1).ToList());
					} // if
				} // if
			} // if

			// goto further parts
			if (sub.SubSymbolCount == 0)
				throw new NotSupportedException(originalNameForDebugging + ": No sub elements supported at part " + parts[0]);

			// Descends into the children with only the parts not yet matched.
			return GetSymbolInfo(originalNameForDebugging, sub.SubSymbols.Cast<TcAdsSymbolInfo>(), parts.Skip(nPartsForSymbol).ToList());
		} // GetSymbolInfo

		/// <summary>
		/// "Motor[2].Speed" becomes motor, 2, speed. A part starting with '[' has index 0 and is
		/// kept as it is.
		/// </summary>
		private static List<string> GetParts(string fullName)
		{
			fullName = fullName.ToLowerInvariant();
			var parts = new List<string>();
			var subparts = fullName.Split('.');

			// resolve arrays [x] to x
			foreach (var sp in subparts)
			{
				var index = sp.IndexOf('[');
				if (index > 0)
				{
					if (sp[sp.Length - 1] != ']')
						throw new NotSupportedException("Missing ] at " + fullName);

					var arrayName = sp.Substring(0, index);
					// The text between the brackets is kept unparsed, so "a[1,2]" yields the part
					// "1,2", which later fails the integer test.
					var arrayIndex = sp.Substring(index + 1, sp.Length - index - 2);
					parts.Add(arrayName);
					parts.Add(arrayIndex);
				}
				else
					parts.Add(sp);
			} // foreach

			return parts;
		} // GetParts

		/// <summary>
		/// Prefers the first dimension of ArrayInfos. Otherwise it parses type text: for "ARRAY
		/// [0..9] OF INT" the lower text runs from after '[' to the first '.', and the upper text
		/// starts two characters after that dot and ends before ']', giving 0 and 9.
		/// </summary>
		internal static void GetArrayBounds(TcAdsSymbolInfo symbol, out uint lowerIndex, out uint upperIndex)
		{
			if (symbol == null)
				throw new ArgumentNullException("symbol");

			if (symbol.IsArray)
			{
				lowerIndex = symbol.ArrayInfos[0].LowerBound;
				// Lower bound 1 with 10 elements gives upper bound 10.
				upperIndex = symbol.ArrayInfos[0].LowerBound + symbol.ArrayInfos[0].Elements - 1;

				return;
			} // if

			if (!symbol.Type.StartsWith("ARRAY"))
				throw new NotSupportedException("Not an array");

			int openBracket = symbol.Type.IndexOf('[');
			int closeBracket = symbol.Type.IndexOf(']');
			int firstDot = symbol.Type.IndexOf('.');

			var lowerText = symbol.Type.Substring(openBracket + 1, firstDot - openBracket - 1);
			var upperText = symbol.Type.Substring(firstDot + 2, closeBracket - firstDot - 2);

			lowerIndex = uint.Parse(lowerText, NumberStyles.Any, CultureInfo.InvariantCulture);
			upperIndex = uint.Parse(upperText, NumberStyles.Any, CultureInfo.InvariantCulture);
		} // GetArrayBounds

		internal static int GetArrayElementsCount(TcAdsSymbolInfo symbol)
		{
			uint lowerIndex;
			uint upperIndex;
			GetArrayBounds(symbol, out lowerIndex, out upperIndex);

			// Both bounds are inclusive, so 0..9 counts 10 elements.
			return (int)(upperIndex - lowerIndex) + 1;
		} // GetArrayElementsCount

		/// <summary>
		/// ArrayInfos may be absent, so a type name beginning with "ARRAY" also counts as an array.
		/// </summary>
		internal static bool IsArray(TcAdsSymbolInfo symbol)
		{
			if (symbol == null)
				throw new ArgumentNullException("symbol");

			// the Arrayinfos param is not there always. (and there type begings with ARRAY... or so)
			return symbol.IsArray || symbol.Type.StartsWith("ARRAY");
		} // IsArray
	} // SymbolInfoProvider
}   // namespace TalbeTor.HmiScreen.Online.BeckhoffAccess
