/*
 * Two structs that stand for a null tagged with a type. The generic one takes its type from T and
 * the other from its constructor. Equality and hashing use only the type, so TypedNull<int>.Value
 * equals new TypedNull(typeof(int)); ToString gives "(Int32) null".
 */
using System;

namespace RENNOTIX.Tools.G2Utility
{
    [global::System.Serializable]
    public struct TypedNull<T> : ITypedNull
    {
        /// <summary>
        /// Boxed once as ITypedNull, so callers can share one instance for each T.
        /// </summary>
        public static readonly ITypedNull Value = default(TypedNull<T>);
        
        public Type Type
        {
            get { return typeof(T); }
        }

        public override bool Equals(object obj)
        {
            return obj is ITypedNull && this.Type == ((ITypedNull)obj).Type;
        }

        public override int GetHashCode()
        {
            return this.Type.GetHashCode();
        }

        public override string ToString()
        {
            return string.Format("({0}) null", this.Type.Name);
        }
    }

    [global::System.Serializable]
    public struct TypedNull : ITypedNull
    {
        private readonly Type type;

        public TypedNull(Type type)
        {
            this.type = type;
        }

        public Type Type
        {
            get { return this.type; }
        }

        public override bool Equals(object obj)
        {
            return obj is ITypedNull && this.Type == ((ITypedNull)obj).Type;
        }

        public override int GetHashCode()
        {
            return this.Type.GetHashCode();
        }

        public override string ToString()
        {
            return string.Format("({0}) null", this.Type.Name);
        }
    }
}
