/*
 * Wraps a remote REST API: each public method builds an HttpClient, sends one blocking GET or PUT
 * to a relative /v2/ path, and hands the HttpResponseMessage to a base-class Execute helper typed
 * with the expected result. WebApiUri, UserName, Password and CompanyKey are read each time a
 * client is built, so they must be set before any request. GetCredentials is the only call sent
 * without Basic authorization and identifies itself by a token instead. Feed and file calls pick
 * the download or redownload endpoint from a feedType string.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using DrasaNia.DataTransferObjects;
using DrasaNia.Log4netLoggerService;
using DrasaNia.ServiceAgents.Contracts;
using Newtonsoft.Json.Linq;

namespace DrasaNia.ServiceAgents
{
    public class RenlerixHttpClientService : BaseServiceAgent, IWebClientService
    {
        private const string URI_CREDENTIALS = "/v2/get-credentials/{0}/";
        private const string URI_POD_CLIENT = "/v2/delivery/pod-client/";
        private const string URI_FIDUCIARIES = "/v2/fiduciaries/";
        private const string URI_FEED_CLIENT = "/v2/delivery/feed/{0}/";
        private const string URI_FEED_CLIENT_REDOWNLOAD = "/v2/delivery/redownload-feed/{0}/";
        /// <summary>
        /// {0} receives the feed index Guid in its default hyphenated form, and {1} receives the
        /// format string.
        /// </summary>
        private const string URI_GET_FILE = "/v2/delivery/download/{0}/{1}/";
        private const string URI_GET_FILE_REDOWNLOAD = "/v2/delivery/redownload/{0}/{1}/";
        private const string JSON_CONTENT_TYPE = "application/json";
        
        /// <summary>
        /// Must be an absolute URI, because it is passed to new Uri, which throws on a null or
        /// relative value. The paths above start with '/', so they resolve against the host root
        /// and any path segment in this value is dropped.
        /// </summary>
        public string WebApiUri { get; set; }

        public RenlerixHttpClientService( ILoggerService loggerService ) : base( loggerService )
        {
        }

        public override void SetCredentials( string userName, 
                                             string password )
        {
            UserName = userName;
            Password = password;
        }

        public override void SetCompanyKey( string companyKey )
        {
            CompanyKey = companyKey;
        }

        /// <summary>
        /// Creates a new client for each request, and the caller disposes it. The Basic header is
        /// Base64 of UTF-8 "user:password". A null part formats as empty, so user "a" with a null
        /// password encodes "a:".
        /// </summary>
        private HttpClient GetHttpClient()
        {
            var httpClient = new HttpClient();
            httpClient.BaseAddress = new Uri( WebApiUri );
            byte[] byteArray = Encoding.UTF8.GetBytes( string.Format( "{0}:{1}", UserName, Password ));
            httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue( "Basic", 
                                                                                            Convert.ToBase64String( byteArray ));
            httpClient.DefaultRequestHeaders.Add( "X-Software-Company", CompanyKey );
            return httpClient;
        }


        public RenlerixCredentials GetCredentials( string token )
        {
            return Execute<RenlerixCredentials>( () =>
                {
                    // Built here instead of through GetHttpClient, so no Basic authorization
                    // header is sent. Only the company header and the JSON Accept header go out.
                    using ( var httpClient = new HttpClient() )
                    {
                        httpClient.BaseAddress = new Uri( WebApiUri );
                        httpClient.DefaultRequestHeaders.Add( "X-Software-Company", CompanyKey );
                        httpClient.DefaultRequestHeaders.Accept.Add( new MediaTypeWithQualityHeaderValue( JSON_CONTENT_TYPE ) );
                        // .Result blocks the calling thread until the request completes, and
                        // failures surface as an AggregateException.
                        var response = httpClient.GetAsync(string.Format( URI_CREDENTIALS, token )).Result;
                        return response;
                    }
                } );
        }

        public RenlerixPodClient GetPodClient()
        {
            return Execute<RenlerixPodClient>( () =>
                {
                    using ( var httpClient = GetHttpClient() )
                    {
                        httpClient.DefaultRequestHeaders.Accept.Add( new MediaTypeWithQualityHeaderValue( JSON_CONTENT_TYPE ) );
                        var response = httpClient.GetAsync( URI_POD_CLIENT ).Result;
                        return response;
                    }
                } );
        }

        public List<RenlerixFiduciary> GetFiduciaries()
        {
            return Execute<List<RenlerixFiduciary>>( () =>
            {
                using ( var httpClient = GetHttpClient() )
                {
                    httpClient.DefaultRequestHeaders.Accept.Add( new MediaTypeWithQualityHeaderValue( JSON_CONTENT_TYPE ) );
                    var response = httpClient.GetAsync( URI_FIDUCIARIES ).Result;
                    return response;
                }
            } );
        }

        public RenlerixPodClient GetPodClient(CancellationToken token)
        {
            return Execute<RenlerixPodClient>(() =>
            {
                using (var httpClient = GetHttpClient())
                {
                    httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue(JSON_CONTENT_TYPE));
                    // Cancelling the token aborts the request. Through .Result this surfaces as an
                    // AggregateException wrapping a TaskCanceledException.
                    var response = httpClient.GetAsync(URI_POD_CLIENT, token).Result;
                    return response;
                }
            });
        }

        public RenlerixFeed GetFeed( string feedType, int id )
        {
            return Execute<RenlerixFeed>( () =>
            {
                using ( var httpClient = GetHttpClient() )
                {
                    // The comparison is exact and case-sensitive, so only "download" selects the
                    // feed endpoint, while "Download", null or any other value selects redownload.
                    // For example, GetFeed("download", 7) requests /v2/delivery/feed/7/.
                    string uri = feedType == "download" ? URI_FEED_CLIENT : URI_FEED_CLIENT_REDOWNLOAD;
                    httpClient.DefaultRequestHeaders.Accept.Add( new MediaTypeWithQualityHeaderValue( JSON_CONTENT_TYPE ) );
                    var response = httpClient.GetAsync( string.Format( uri, id ) ).Result;
                    return response;
                }
            } );
        }

        public RenlerixFile GetFile( string feedType, Guid feed_index, string format )
        {
            // The delegate writes this value through the closure. It stays 0 when the response has
            // no Content-Length header.
            int length = 0;
            var strm = ExecuteReadAsStream( () =>
                {
                    using ( var httpClient = GetHttpClient() )
                    {
                        string uri = feedType == "download" ? URI_GET_FILE : URI_GET_FILE_REDOWNLOAD;
                        // Unlike the JSON calls, no Accept header is added, and the body is
                        // consumed by ExecuteReadAsStream.
                        var response = httpClient.GetAsync( string.Format( uri, feed_index.ToString(), format )).
                            Result;
                        IEnumerable<string> values;
                        // Content-Length is looked up on the content headers, not the response
                        // headers.
                        if ( response.Content.Headers.TryGetValues( "Content-Length", out values ))
                        {
                            // Int32.Parse throws for a length above Int32.MaxValue, so a file of 2
                            // GiB or more fails here.
                            length = Int32.Parse( values.First() );
                        }
                        return response;
                    }
                } );
            return new RenlerixFile()
                {
                    FileLength = length,
                    FileStream = strm
                };
        }

        public bool SetFeedOffset( string feedType, int feedId, Guid feedIndex )
        {
            Execute( () =>
            {
                using ( var httpClient = GetHttpClient() )
                {
                    JObject data = new JObject();
                    // The Guid is stored as a JSON string, giving a body such as {"feed_offset":
                    // "<guid>"}.
                    data["feed_offset"] = feedIndex;
                    string postData = data.ToString();
                    // Uses the same path choice as GetFeed, so the offset is PUT to the feed
                    // endpoint for feedId.
                    string uri = feedType == "download" ? URI_FEED_CLIENT : URI_FEED_CLIENT_REDOWNLOAD;
                    var content = new StringContent( postData, Encoding.UTF8, JSON_CONTENT_TYPE );
                    var response = httpClient.PutAsync( string.Format(uri, feedId),
                                                                 content ).Result;
                    return response;
                }
            } );
            // Returns true whenever Execute returns without throwing, because the response is not
            // inspected here.
            return true;
        }
    }
}
