// Stand-in of the host's API (RentaRel.CustomActionApi): how CommandLineBuilder quotes a value.
namespace RentaRel.CustomActionApi
{
    public enum Quoting
    {
        /// <summary>The value is added as it is.</summary>
        None,

        /// <summary>The value is quoted when it holds a space and no quote of its own.</summary>
        Argument,

        /// <summary>The value is always quoted, escaped as the C runtime reads its arguments.</summary>
        ArgumentCompositeCRT,

        /// <summary>The value is always wrapped in quotes.</summary>
        WithQuotes
    }
}
