/*
 * Declares members that differ in one trait at a time. Run and Walk share a signature, Jog takes a
 * string and Stroll is generic. Source and Target both have Kept, but Size and Changed differ in
 * type, and Same repeats only Kept. Hidden and Secret vary the access level.
 */
using System;

namespace Fixtures.Validation
{
    public class Members
    {
        public int Count;
        public int Total;
        internal int Hidden;

        public virtual void Spin()
        {
        }

        public void Run(int times)
        {
        }

        public void Walk(int times)
        {
        }

        public void Jog(string pace)
        {
        }

        public void Stroll<T>(int times)
        {
        }
    }

    public class Moved
    {
        public void Run(int times)
        {
        }
    }

    public class Source
    {
        public int Kept;
        public int Dropped;
        public int Size { get; set; }
        public event EventHandler Clicked;
        public event EventHandler Changed;
        private int Secret { get { return 0; } }

        public class Inner
        {
        }
    }

    public class Target
    {
        public int Kept;
        public string Size { get; set; }
        public event Action Changed;
    }

    public class Same
    {
        public int Kept;
    }
}
