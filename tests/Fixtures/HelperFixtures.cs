/*
 * Provides types that HelperTests reads with Cecil: a generic class nested in a generic class, and
 * members of each kind with mixed access levels.
 */
using System;

namespace Fixtures.Helpers
{
    public class Outer<T>
    {
        public class Inner<U>
        {
        }
    }

    public class Members
    {
        internal int Hidden;

        public string Name { get; private set; }

        public event EventHandler Raised;

        protected void Guard()
        {
        }
    }
}
