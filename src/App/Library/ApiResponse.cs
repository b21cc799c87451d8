/*
 * Holds an API call's result: success and JSON flags plus raw body.
 */
namespace DalnoVia.App.Library
{
    public struct ApiResponse
    {
        public bool IsJson { get; set; }
        public bool IsSuccess { get; set; }
        public string Body { get; set; }
    }
}
