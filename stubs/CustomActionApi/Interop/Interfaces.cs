// Stand-in of the host's API (RentaRel.CustomActionApi.Interop): what the host hands an action.
namespace RentaRel.CustomActionApi.Interop
{
    public interface IProperty
    {
        bool AsBoolean { get; }
    }

    /// <summary>
    /// The host's properties are indexed properties: they are reached both as PropertyAsString["x"]
    /// and as get_PropertyAsString("x").
    /// </summary>
    public interface IPropertyStore
    {
        IndexedProperty<string> PropertyAsString { get; }

        IndexedProperty<bool> PropertyAsBoolean { get; }

        IndexedProperty<double> PropertyAsDouble { get; }

        IndexedProperty<IProperty> PropertiesByName { get; }

        string get_PropertyAsString(string name);

        bool get_PropertyAsBoolean(string name);

        int get_PropertyAsInteger(string name);

        IProperty get_PropertiesByName(string name);
    }

    public interface IOptionsObject
    {
        IPropertyStore Properties { get; }
    }

    public interface ICustomActionValidateContext
    {
        IOptionsObject GetOptionsObject(string category, string name);
    }

    public interface ICustomActionExecuteContext : ICustomActionValidateContext
    {
        IPropertyStore Properties { get; }

        void SendLogMessage(string message);

        void SendLogMessage(string message, StatusType status);

        string ExpandExpression(string expression, bool throwOnUnknown);

        bool TryExpandExpression(string caption, string expression, bool required, ref string result);

        void SetVariable(string name, string value);
    }
}
