// Stand-in of the host's API (RentaRel.CustomActionApi.Interop): the status of a log message.
namespace RentaRel.CustomActionApi.Interop
{
    public enum StatusType
    {
        Success,
        Warning,
        Error,
        Fail
    }
}
