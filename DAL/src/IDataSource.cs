/*
 * Status codes shared by data sources, and the try-style contract they implement.
 */
namespace DAL
{
    public enum RequestStatusCode : int
    {
        OK = 0,
        NotFound,
        NeedRetry,
        Error
    }

    public interface IDataSource<T> where T : class
    {
        RequestStatusCode TryGetData(string query, out T data);
    }
}
