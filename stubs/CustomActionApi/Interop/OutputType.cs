// Stand-in of the host's API (RentaRel.CustomActionApi.Interop): the stream a line of the program's output came from.
namespace RentaRel.CustomActionApi.Interop
{
    public enum OutputType
    {
        Stdout,
        Stderr
    }
}
