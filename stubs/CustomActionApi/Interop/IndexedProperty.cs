// Stand-in of the host's API (RentaRel.CustomActionApi.Interop): one indexed property of a property store.
namespace RentaRel.CustomActionApi.Interop
{
    using System;

    public class IndexedProperty<T>
    {
        private readonly Func<string, T> _get;
        private readonly Action<string, T> _set;

        public IndexedProperty(Func<string, T> get, Action<string, T> set = null)
        {
            _get = get;
            _set = set;
        }

        public T this[string name]
        {
            get { return _get(name); }
            set { _set(name, value); }
        }
    }
}
