namespace RENNOTIX.ToolsBase.Model.ConsoleAutomation
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net;
    using RENNOTIX.Base.Model.Errors;
    using RENNOTIX.Tools.Base;
    using RENNOTIX.Tools.G2Utility;

    /// <summary>
    /// Describes one target by name, type, class, network settings and the errors recorded for it.
    /// Equality compares all of these, including the errors in order.
    /// </summary>
    public class TargetInfo : IEquatable<TargetInfo>
    {
        public string Name { get; private set; }

        public TargetType Type { get; private set; }

        public TargetClass Class { get; private set; }

        public NetworkSettings NetworkSettings { get; private set; }

        public IEnumerable<ErrorMessage> Errors
        {
            get { return this.errors; }
        }

        /// <summary>
        /// Filled once in the constructor and exposed read-only through Errors.
        /// </summary>
        private readonly List<ErrorMessage> errors = new List<ErrorMessage>(3);

        public TargetInfo(string name, TargetType type, TargetClass targetClass, NetworkSettings netWorkSettings, IEnumerable<ErrorMessage> errors)
        {
            G2Debug.AssertHasValue(name);
            G2Debug.AssertNotNull(netWorkSettings);
            G2Debug.AssertNotNull(errors);

            this.Name = name;
            this.Type = type;
            this.Class = targetClass;
            this.NetworkSettings = netWorkSettings;
            this.errors.AddRange(errors);
        }

        public TargetInfo(string name, TargetType type, TargetClass targetClass, NetworkSettings netWorkSettings)
            : this(name, type, targetClass, netWorkSettings, System.Linq.Enumerable.Empty<ErrorMessage>())
        { }

        /// <summary>
        /// Uses a NetworkSettings with no adapters, for which IsValid is false.
        /// </summary>
        public TargetInfo(string name, TargetType type, TargetClass targetClass, IEnumerable<ErrorMessage> errors)
            : this(name, type, targetClass, new NetworkSettings(), errors)
        { }

        public bool Equals(TargetInfo other)
        {
            // Delegates to TargetInfoExtensions.Equals, which also handles null and same-reference
            // cases.
            return TargetInfoExtensions.Equals(this, other);
        }
    }

    public static class TargetInfoExtensions
    {
        public static bool Equals(this TargetInfo @this, TargetInfo other)
        {
            // Errors must match element by element in the same order. The same errors in a
            // different order make the infos unequal.
            return ReferenceEquals(@this, other) || (@this != null && other != null && @this.Name.Equals(other.Name) && @this.Type.Equals(other.Type) && @this.Class.Equals(other.Class) && @this.NetworkSettings.Equals(other.NetworkSettings) && @this.Errors.SequenceEqual(other.Errors));
        }
    }

    /// <summary>
    /// Holds a target's network adapters grouped by Adapter.Type. Development and game adapters
    /// stand in for each other when one group is empty, and equality compares adapters in group
    /// order.
    /// </summary>
    public class NetworkSettings : IEquatable<NetworkSettings>
    {
        /// <summary>
        /// One list per Adapter.Type value, indexed by the enum's integer value.
        /// </summary>
        private readonly List<Adapter>[] adapterGroups = new List<Adapter>[EnumUtil.GetNumElements<Adapter.Type>()];

        public NetworkSettings()
        {
            for (int i = 0; i < this.adapterGroups.Length; ++i)
            {
                this.adapterGroups[i] = new List<Adapter>();
            }
        }

        public NetworkSettings(IEnumerable<Adapter> adapters)
            : this()
        {
            G2Debug.AssertNotEmpty(adapters);

            // Place adapters into the appropriate group.
            foreach (Adapter adapter in adapters)
            {
                // Null adapters and adapters without a target address are dropped. The constructor
                // can therefore produce empty groups even from a non-empty input.
                if (adapter != null && adapter.HasAddress)
                {
                    this.adapterGroups[(int)adapter.type].Add(adapter);
                }
            }
        }

        public NetworkSettings(NetworkSettings other)
            : this(other.Adapters)
        { }

        public IEnumerable<Adapter> Adapters
        {
            // Yields development adapters, then game, then unspecified, each in insertion order.
            // Equals depends on this order.
            get { return this.adapterGroups.SelectMany(LinqUtil.Identity); }
        }

        public Adapter DevelopmentAdapter
        {
            // Throws from First when both the development and game groups are empty. Check
            // HasDevelopmentAdapter first.
            get { return this.DevelopmentAdapters.First(); }
        }

        public Adapter GameAdapter
        {
            get { return this.GameAdapters.First(); }
        }

        public IEnumerable<Adapter> DevelopmentAdapters
        {
            // Falls back to the game group when no development adapter exists, and vice versa for
            // GameAdapters.
            get { return this.adapterGroups[(int)Adapter.Type.DEVELOPMENT].Any() ? this.adapterGroups[(int)Adapter.Type.DEVELOPMENT] : this.adapterGroups[(int)Adapter.Type.GAME]; }
        }

        public IEnumerable<Adapter> GameAdapters
        {
            get { return this.adapterGroups[(int)Adapter.Type.GAME].Any() ? this.adapterGroups[(int)Adapter.Type.GAME] : this.adapterGroups[(int)Adapter.Type.DEVELOPMENT]; }
        }

        public bool Has(Adapter.Type type)
        {
            // Matches the fallback: development or game is present if either group is non-empty.
            // NOT_SPECIFIED checks only its own group.
            return (type == Adapter.Type.DEVELOPMENT || type == Adapter.Type.GAME) ?
                this.adapterGroups[(int)Adapter.Type.DEVELOPMENT].Any() || this.adapterGroups[(int)Adapter.Type.GAME].Any() :
                this.adapterGroups[(int)type].Any();
        }

        public bool HasDevelopmentAdapter()
        {
            return this.Has(Adapter.Type.DEVELOPMENT);
        }

        public bool HasGameAdapter()
        {
            return this.Has(Adapter.Type.GAME);
        }

        public bool IsValid()
        {
            // Settings holding only NOT_SPECIFIED adapters are not valid.
            return this.HasDevelopmentAdapter() || this.HasGameAdapter();
        }

        public bool Equals(NetworkSettings other)
        {
            // The same adapters in a different order within a group compare unequal.
            return ReferenceEquals(this, other) || (other != null && this.Adapters.SequenceEqual(other.Adapters));
        }

        public class Adapter : IEquatable<Adapter>
        {
            public enum Type
            {
                DEVELOPMENT,
                GAME,
                NOT_SPECIFIED,
            }

            public Type type;

            public Adapter(Type type, IPAddress address, IPAddress subnetMask, IPAddress gatewayAddress = null)
            {
                this.type = type;
                // LOCAL is always set to IPAddress.None, so it is never null. Target address and
                // subnet mask that fail NetworkUtil.IsValid become null, which makes HasAddress
                // false.
                this.addresses[(int)TypedIpAddress.Type.LOCAL] = IPAddress.None;
                this.addresses[(int)TypedIpAddress.Type.TARGET] = NetworkUtil.IsValid(address) ? address : null;
                this.addresses[(int)TypedIpAddress.Type.SUBNET] = NetworkUtil.IsValid(subnetMask) ? subnetMask : null;
                this.addresses[(int)TypedIpAddress.Type.GATEWAY] = gatewayAddress ?? IPAddress.None;
            }

            /// <summary>
            /// The type field is not assigned here, so it keeps its default, the first enum member
            /// DEVELOPMENT. Address kinds not supplied stay null, and a later duplicate kind
            /// overwrites an earlier one.
            /// </summary>
            public Adapter(params TypedIpAddress[] addresses)
            {
                this.addresses[(int)TypedIpAddress.Type.LOCAL] = IPAddress.None;

                foreach (TypedIpAddress typedIpAddress in addresses.Where(TypedIpAddressExtensions.IsValid))
                {
                    this.addresses[(int)typedIpAddress.IpType] = typedIpAddress.Address;
                }
            }

            public Adapter(Adapter other)
                : this(other.type, other.Address, other.SubnetMask, other.GatewayAddress)
            { }

            public bool HasAddress
            {
                get { return this.Address != null; }
            }

            public bool IsValid
            {
                // True only when every address kind is set, with LOCAL counting as set because it
                // holds IPAddress.None.
                get { return this.addresses.All(LinqUtil.IsNotNull); }
            }

            public IPAddress Address
            {
                get { return this.addresses[(int)TypedIpAddress.Type.TARGET]; }
            }

            public IPAddress SubnetMask
            {
                get { return this.addresses[(int)TypedIpAddress.Type.SUBNET]; }
            }

            public IPAddress GatewayAddress
            {
                get { return this.addresses[(int)TypedIpAddress.Type.GATEWAY]; }
            }

            public IPAddress NetAddress
            {
                get { return NetworkUtil.GetNetAddress(this.Address, this.SubnetMask); }
            }

            public bool Equals(Adapter other)
            {
                // Only the address entries are compared; the type field is not part of equality.
                if (this.addresses.Length != other.addresses.Length)
                {
                    return false;
                }

                bool isEqual = true;

                for (var i = 0; i < this.addresses.Length; ++i)
                {
                    isEqual = isEqual && ObjectUtil.SafeEquals(this.addresses[i], other.addresses[i]);
                }

                return isEqual;
            }

            /// <summary>
            /// One entry per TypedIpAddress.Type, indexed by the enum's integer value.
            /// </summary>
            private readonly IPAddress[] addresses = new IPAddress[EnumUtil.GetNumElements<TypedIpAddress.Type>()];
        }
    }
}
