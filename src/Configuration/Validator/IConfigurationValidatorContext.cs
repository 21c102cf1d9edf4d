/*
 * Validator services: resolve type specs, find configured type replacements, map types, and hold a
 * whitelist and an ignored-entry counter.
 */
using Mono.Cecil;

namespace APIUpdater.Framework.Configuration.Validator
{
	public interface IConfigurationValidatorContext
	{
		TypeDefinition ResolveTypeSpec(TypeReferenceSpec type);
		TypeReferenceSpec FindTypeReplacementFor(TypeReferenceSpec original);
		TypeReference TypeFor(TypeReference type);
		UpdateConfigurationExemption WhiteList { get; }
		int Ignored { get; set; }
	}
}
