/*
 * Returns an HttpClient to use for HTTP requests.
 */
namespace TALRAREL.Mobile.Interfaces;

using System.Net.Http;

public interface IHttpClientFactory
{
    HttpClient GetClient();
}
