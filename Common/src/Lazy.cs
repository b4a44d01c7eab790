using System;

namespace Common
{
    /// <summary>
    /// Made once on first read; a factory that throws leaves nothing kept, so the next read tries again.
    /// </summary>
    public class Lazy<T> where T : class
    {
        private readonly Func<T> _factory;
        private readonly object _sync = new object();
        private T _value;

        public Lazy(Func<T> factory)
        {
            _factory = factory;
        }

        public T Value
        {
            get
            {
                lock (_sync)
                {
                    return _value ?? (_value = _factory());
                }
            }
        }
    }
}
