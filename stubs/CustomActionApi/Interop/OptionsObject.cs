// Stand-in of the host's API (RentaRel.CustomActionApi.Interop): one page of the host's options.
namespace RentaRel.CustomActionApi.Interop
{
    public class OptionsObject : IOptionsObject
    {
        public OptionsObject(string category, string name, IPropertyStore properties)
        {
            Category = category;
            Name = name;
            Properties = properties;
        }

        public string Category { get; private set; }

        public string Name { get; private set; }

        public IPropertyStore Properties { get; private set; }
    }
}
