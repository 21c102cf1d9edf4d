// Stand-in for the visitor library that the configuration code imports, which no registry serves.
// It holds only what the library calls: a Visitor that walks an assembly's types and their
// members, the Context handed to each Visit, and the Accept extension that starts the walk.
using Mono.Cecil;

namespace Unity.Cecil.Visitor
{
    public class Context
    {
        internal Context(Context parent, object data)
        {
            Parent = parent;
            Data = data;
        }

        public Context Parent { get; }
        public object Data { get; }
    }

    public abstract class Visitor
    {
        internal void VisitAssembly(AssemblyDefinition assembly)
        {
            foreach (var module in assembly.Modules)
                foreach (var type in module.Types)
                    Visit(type, new Context(null, type));
        }

        protected virtual void Visit(TypeDefinition typeDefinition, Context context)
        {
            foreach (var nested in typeDefinition.NestedTypes)
                Visit(nested, new Context(context, nested));
            foreach (var field in typeDefinition.Fields)
                Visit(field, new Context(context, field));
            foreach (var property in typeDefinition.Properties)
                Visit(property, new Context(context, property));
            foreach (var method in typeDefinition.Methods)
                Visit(method, new Context(context, method));
            foreach (var @event in typeDefinition.Events)
                Visit(@event, new Context(context, @event));
        }

        protected virtual void Visit(FieldDefinition fieldDefinition, Context context)
        {
        }

        protected virtual void Visit(PropertyDefinition propertyDefinition, Context context)
        {
        }

        protected virtual void Visit(MethodDefinition methodDefinition, Context context)
        {
        }

        protected virtual void Visit(EventDefinition eventDefinition, Context context)
        {
        }
    }

    public static class AssemblyDefinitionExtensions
    {
        public static void Accept(this AssemblyDefinition assembly, Visitor visitor)
        {
            visitor.VisitAssembly(assembly);
        }
    }
}
