/*
 * Namespace and name pair, built implicitly from a dotted string and joined back by FullName.
 */
namespace APIUpdater.Framework.Configuration
{
    public struct SimpleName
    {
        public string Namespace;
        public string Name;

        private SimpleName(string @namespace, string name)
        {
            Namespace = @namespace;
            Name = name;
        }

        /// <summary>
        /// Only the first two dot-separated parts are kept, so A.B.C gives A and B. A string
        /// without a dot throws IndexOutOfRangeException, and null throws NullReferenceException.
        /// </summary>
        public static implicit operator SimpleName(string fullName)
        {
            var parts = fullName.Split('.');
            return new SimpleName(parts[0], parts[1]);
        }

        public string FullName
        {
            get { return Namespace + "." + Name; }
        }
    }
}
