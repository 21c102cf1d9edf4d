/*
 * Equality comparer base for member definitions. Two members are equal when they share a name and
 * the second's element type, mapped through the replacement resolver, matches the first's element
 * type. The subclass's extra check must also pass.
 */
using System;
using System.Collections.Generic;
using Mono.Cecil;
using APIUpdater.Framework.Util;

namespace APIUpdater.Framework.Configuration.Validator
{
	    public abstract class MemberDefinitionComparerBase<T> : IEqualityComparer<T> where T : class, IMemberDefinition
	    {
	        public abstract TypeReference ElementTypeOf(T member);

	        readonly Func<TypeReference, TypeReferenceSpec>  replacementResolver;

	        protected MemberDefinitionComparerBase(Func<TypeReference, TypeReferenceSpec>  replacementResolver)
	        {	            
	            this.replacementResolver = replacementResolver;
	        }

	        protected TypeReferenceSpec ResolveMappedTypeName(TypeReference t)
	        {
	            return replacementResolver(t);
	        }


	        /// <summary>
	        /// Not symmetric: only y's element type goes through the resolver. SpecificValidation's
	        /// parameters show that x is the target-side member and y the source.
	        /// </summary>
	        bool IEqualityComparer<T>.Equals(T x, T y)
	        {
	            if (ReferenceEquals(x,y)) return true;
	            if (ReferenceEquals(y, null) || ReferenceEquals(x, null)) return false;
	            if (x.Name != y.Name) return false;
	            var xElementType = ElementTypeOf(x).AsReferenceSpec();
	            var mappedYElementType = replacementResolver(ElementTypeOf(y));
	            if (!xElementType.Matches(mappedYElementType)) return false;
	            return SpecificValidation(x,y);
	        }

	        int IEqualityComparer<T>.GetHashCode(T obj)
            {
                // Hashing only the name agrees with Equals, which never equates members with
                // different names; same-named members are then told apart by Equals.
                return obj.Name.GetHashCode();
            }


	        /// <summary>
	        /// Accepts every pair by default; subclasses override it to add member-specific checks.
	        /// </summary>
	        protected virtual bool SpecificValidation(T target, T source)
	        {
	            return true;
	        }
	    }
}
