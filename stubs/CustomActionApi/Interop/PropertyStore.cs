// Stand-in of the host's API (RentaRel.CustomActionApi.Interop): the in-memory property store the host hands an action.
// Names match exactly; values are kept as text: booleans as True/False, numbers in the invariant culture.
namespace RentaRel.CustomActionApi.Interop
{
    using System.Collections.Generic;
    using System.Globalization;

    public class PropertyStore : IPropertyStore
    {
        private readonly Dictionary<string, string> _values = new Dictionary<string, string>();

        public PropertyStore()
        {
            PropertyAsString = new IndexedProperty<string>(get_PropertyAsString, (name, value) => _values[name] = value);
            PropertyAsBoolean = new IndexedProperty<bool>(get_PropertyAsBoolean);
            PropertyAsDouble = new IndexedProperty<double>(name => double.Parse(get_PropertyAsString(name), CultureInfo.InvariantCulture));
            PropertiesByName = new IndexedProperty<IProperty>(get_PropertiesByName);
        }

        public IndexedProperty<string> PropertyAsString { get; private set; }

        public IndexedProperty<bool> PropertyAsBoolean { get; private set; }

        public IndexedProperty<double> PropertyAsDouble { get; private set; }

        public IndexedProperty<IProperty> PropertiesByName { get; private set; }

        public string get_PropertyAsString(string name)
        {
            string value;
            if (!_values.TryGetValue(name, out value))
            {
                throw new KeyNotFoundException("The property '" + name + "' does not exist.");
            }

            return value;
        }

        public bool get_PropertyAsBoolean(string name)
        {
            return bool.Parse(get_PropertyAsString(name));
        }

        public int get_PropertyAsInteger(string name)
        {
            return int.Parse(get_PropertyAsString(name), CultureInfo.InvariantCulture);
        }

        public IProperty get_PropertiesByName(string name)
        {
            return _values.ContainsKey(name) ? new Property(this, name) : null;
        }

        private class Property : IProperty
        {
            private readonly PropertyStore _store;
            private readonly string _name;

            public Property(PropertyStore store, string name)
            {
                _store = store;
                _name = name;
            }

            public bool AsBoolean
            {
                get { return _store.get_PropertyAsBoolean(_name); }
            }
        }
    }
}
