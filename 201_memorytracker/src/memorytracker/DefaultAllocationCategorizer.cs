/*
 * Builds the hierarchical domain name an allocation is reported under, from up to three parts.
 * These are a scope part unless the scope mode is None, a pool part when a pool name is given, and
 * a part derived from the call stack. Scope and pool parts are cached per name until Reset, and
 * the stack's domain ID is cached on the FrameList itself, where -1 means not yet computed.
 */
namespace memorytracker {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using RENNOTIX.Tools.G2Utility;
    using RENNOTIX.Tools.Base;
    using RENNOTIX.Base.Model.Budgets;


    public sealed class DefaultAllocationCategorizer : IAllocationCategorizer
    {
		readonly ScopeMode scopeMode;
		readonly DomainStatistics domainStatistics;
        readonly Dictionary<string, DomainName> scopeDomainNameCache = new Dictionary<string, DomainName>();
        readonly Dictionary<string, DomainName> poolDomainNameCache = new Dictionary<string, DomainName>();

        public DefaultAllocationCategorizer(DomainStatistics domainStatistics, ScopeMode scopeMode)
        {
			this.domainStatistics = domainStatistics;
			this.scopeMode = scopeMode;
        }

		public void Reset()
        {
			domainStatistics.ResetAddressCache();
			scopeDomainNameCache.Clear();
			poolDomainNameCache.Clear();
		}

		const bool USE_TRANSITIONAL_RESOURCE_ID_SYNTAX = true;

		static readonly DomainName RESOURCE_DOMAIN_NAME = new DomainName("Resource");
        static readonly DomainName UNSCOPED_DOMAIN_NAME = new DomainName("Unscoped");
        /// <summary>
        /// A static buffer shared by every instance and call; each call refills it from slot 0 and
        /// passes the DomainName constructor the number of filled slots i.
        /// </summary>
        static DomainName[] domainParts = new DomainName[3];
        	
		public DomainName GetFullDomainName(string poolName, string scopeName, Func<UInt64, string> findSymbolByAddress, FrameList stack)
		{

			int i = 0;

			if (scopeMode != ScopeMode.None) {

				if (scopeName != null)
				{
					DomainName scopeDomainName;
					if (!scopeDomainNameCache.TryGetValue(scopeName, out scopeDomainName))
					{
						// The out value from the failed lookup is passed in, and it comes back
						// unchanged only for an unknown scope mode.
						scopeDomainNameCache[scopeName] = scopeDomainName = GetScopeDomainName(scopeName, scopeDomainName);
					}
                    domainParts[i++] = scopeDomainName;
				}
				else
					domainParts[i++] = UNSCOPED_DOMAIN_NAME;
			}

			if (poolName != null)
			{
				DomainName poolDomainName;
				if (!poolDomainNameCache.TryGetValue(poolName, out poolDomainName))
				{
					poolDomainNameCache[poolName] = poolDomainName = new DomainName(poolName);
				}
				domainParts[i++] = poolDomainName;
			}

			int stackDomainID = stack.CachedDomainID;
			if (stackDomainID == -1)
			{
				stackDomainID = domainStatistics.GetDomainID(stack.Frames, findSymbolByAddress);
				stack.CachedDomainID = stackDomainID;
			}
			domainParts[i++] = domainStatistics.GetFullDomainName(stackDomainID);
			return new DomainName(ref domainParts, i);
		}

		private DomainName GetScopeDomainName(string scopeName, DomainName scopeDomainName)
        {
			switch (scopeMode)
			{
				case ScopeMode.Raw:
					if (ResourceID.IsValidResourceID(scopeName, USE_TRANSITIONAL_RESOURCE_ID_SYNTAX))
					{
						var names = new List<string>();
						var idToReport = scopeName.AsResourceID();
						// Walks from the outermost derived ID back to its source, then reverses
						// the list. For C derived from B derived from A, the list is built as
						// suffix of C, suffix of B, A, Resource, and ends as Resource, A, suffix
						// of B, suffix of C.
						while (idToReport.IsDerived)
						{
							names.Add(idToReport.DerivedSuffix);
							idToReport = idToReport.SourceResourceID;
						}
						names.Add(idToReport.AsString());
						names.Add("Resource");
						names.Reverse();
						scopeDomainName = new DomainName(names.ToArray());
					}
					else
						scopeDomainName = new DomainName("Code", scopeName);
					break;
				case ScopeMode.SimplifiedResources:
					if (ResourceID.IsValidResourceID(scopeName, USE_TRANSITIONAL_RESOURCE_ID_SYNTAX))
						scopeDomainName = RESOURCE_DOMAIN_NAME;
					else
						scopeDomainName = new DomainName("Code", scopeName);
					break;
				case ScopeMode.ResourceOwners:
					if (ResourceID.IsValidResourceID(scopeName, USE_TRANSITIONAL_RESOURCE_ID_SYNTAX))
					{
						var idToReport = scopeName.AsResourceID();
						// Resources are grouped under Resource by their owner's short name.
						var owner = Singleton<RuntimeResourceOwnerFactory>.Instance[idToReport];
						scopeDomainName = new DomainName("Resource", owner.ShortName);
					}
					else
						scopeDomainName = new DomainName("Code", scopeName);
					break;
				default:
					G2Debug.Fail(string.Format("Unknown scope mode {0}", scopeMode));
					break;
			}

			return scopeDomainName;
        }
    }
}
