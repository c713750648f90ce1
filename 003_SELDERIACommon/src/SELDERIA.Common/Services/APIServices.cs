/*
 * Thin HTTP helpers that create a fresh HttpClient per call, resolve servicePrefix + controller
 * against urlBase, optionally add an Authorization header, and convert JSON with Newtonsoft. The
 * JSON methods turn a non-success status into APIException carrying the numeric status; Post and
 * Put also wrap any other failure as StatusCode -1, while the JSON Get methods let other errors
 * escape. Download helpers return null on any non-200 or error; uploads return the integer the
 * server replies with, -1 for non-200, and either -99 or an exception on failure. The class holds
 * no fields, so calls share no state and need no order.
 */
using SELDERIA.Common.Entities;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;

namespace SELDERIA.Common.Services
{
    /// <summary>
    /// Carries an HTTP status, or -1 for failures without one, plus a text payload; no message
    /// reaches the base Exception, so Message stays the framework default and callers should read
    /// StatusCode and Content.
    /// </summary>
    public class APIException : Exception
    {
        public int StatusCode { get; set; }
        /// <summary>
        /// Holds the status name in most methods (404 gives "NotFound"), the raw reply body in the
        /// tokened GetListAsync, or an exception's message when StatusCode is -1.
        /// </summary>
        public string Content { get; set; }
    }
    public class APIServices
    {
        /// <summary>
        /// Unauthenticated GET whose body is deserialized into T; only APIException is caught, so
        /// network, URI and JSON errors escape with their own types.
        /// </summary>
        public async Task<T> GetListAsync<T>(string urlBase, string servicePrefix, string controller)
        {
            try
            {
                using (var client = new HttpClient())
                {
                    client.BaseAddress = new Uri(urlBase);
                    using (var response = await client.GetAsync(servicePrefix + controller))
                    {
                        // The body is read before the status check, but on failure it is dropped
                        // and only the status name is kept.
                        var result = await response.Content.ReadAsStringAsync();

                        if (!response.IsSuccessStatusCode)
                        {
                            throw new APIException { StatusCode = (int)response.StatusCode, Content = response.StatusCode.ToString() };
                        }

                        return JsonConvert.DeserializeObject<T>(result);
                    }
                }
            }
            catch (APIException exx)
            {
                // The new instance keeps StatusCode and Content but its stack trace starts here.
                throw new APIException { StatusCode = exx.StatusCode, Content = exx.Content };
            }
        }

        /// <summary>
        /// Same request, status check and error handling as the three-argument GetListAsync.
        /// </summary>
        public async Task<T> GetListAsyncOriginal<T>(string urlBase, string servicePrefix, string controller)
        {
            try
            {
                using (var client = new HttpClient())
                {
                    client.BaseAddress = new Uri(urlBase);
                    using (var response = await client.GetAsync(servicePrefix + controller))
                    {
                        var result = await response.Content.ReadAsStringAsync();

                        if (!response.IsSuccessStatusCode)
                        {
                            throw new APIException { StatusCode = (int)response.StatusCode, Content = response.StatusCode.ToString() };
                        }

                        return JsonConvert.DeserializeObject<T>(result);
                    }
                }
            }
            catch (APIException exx)
            {
                throw new APIException { StatusCode = exx.StatusCode, Content = exx.Content };
            }
        }

        /// <summary>
        /// Authenticated GET; unlike the other JSON helpers, a failing status puts the reply body
        /// text into Content, so server error details reach the caller.
        /// </summary>
        public async Task<T> GetListAsync<T>(string urlBase, string servicePrefix, string controller, string tokenType, string accessToken)
        {
            try
            {
                using (var client = new HttpClient())
                {
                    client.BaseAddress = new Uri(urlBase);
                    // The header is scheme then parameter: tokenType "Bearer" with accessToken
                    // "abc" sends Authorization: Bearer abc on every request from this short-lived
                    // client.
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue(tokenType, accessToken);

                    using (var response = await client.GetAsync(servicePrefix + controller))
                    {
                        var result = await response.Content.ReadAsStringAsync();

                        if (!response.IsSuccessStatusCode)
                        {
                            throw new APIException { StatusCode = (int)response.StatusCode, Content = result };
                        }

                        return JsonConvert.DeserializeObject<T>(result);
                    }
                }
            }
            catch (APIException exx)
            {
                throw new APIException { StatusCode = exx.StatusCode, Content = exx.Content };
            }
        }

        /// <summary>
        /// Returns the body bytes only for status 200; any other status, other 2xx codes included,
        /// and any exception yield null, so callers cannot tell a missing resource from a network
        /// failure.
        /// </summary>
        public async Task<byte[]> DownloadImageAsync(string urlBase, string servicePrefix, string controller)
        {
            try
            {
                using (var client = new HttpClient())
                {
                    client.BaseAddress = new Uri(urlBase);
                    using (var response = await client.GetAsync(servicePrefix + controller))
                    {
                        if (response.StatusCode == HttpStatusCode.OK)
                        {
                            return await response.Content.ReadAsByteArrayAsync();
                        }
                        return null;
                    }
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Same null-unless-200 behavior as the unauthenticated overload, with the Authorization
        /// header built from tokenType and accessToken.
        /// </summary>
        public async Task<byte[]> DownloadImageAsync(string urlBase, string servicePrefix, string controller, string tokenType, string accessToken)
        {
            try
            {
                using (var client = new HttpClient())
                {
                    client.BaseAddress = new Uri(urlBase);
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue(tokenType, accessToken);
                    using (var response = await client.GetAsync(servicePrefix + controller))
                    {
                        if (response.StatusCode == HttpStatusCode.OK)
                        {
                            return await response.Content.ReadAsByteArrayAsync();
                        }
                        return null;
                    }
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Serializes model to JSON, POSTs it and deserializes the reply into T. A failing status
        /// becomes APIException with the code and its name; any other exception, such as a bad
        /// urlBase, a timeout or unreadable reply JSON, becomes APIException with StatusCode -1 and
        /// the exception's message.
        /// </summary>
        public async Task<T> PostAsync<T>(string urlBase, string servicePrefix, string controller, object model)
        {
            try
            {
                // Sent as UTF-8 with media type application/json; Newtonsoft's default settings
                // write null properties too, so every member of model reaches the server.
                var requestContent = new StringContent(JsonConvert.SerializeObject(model), Encoding.UTF8, "application/json");

                using HttpClient client = new HttpClient();
                client.BaseAddress = new Uri(urlBase);

                string uri = servicePrefix + controller;
                using var response = await client.PostAsync(uri, requestContent);
                var result = await response.Content.ReadAsStringAsync();

                if (!response.IsSuccessStatusCode)
                {
                    throw new APIException { StatusCode = (int)response.StatusCode, Content = response.StatusCode.ToString() };
                }

                return JsonConvert.DeserializeObject<T>(result);
            }
            catch (APIException ex)
            {
                // Catching APIException separately keeps the real status instead of letting the
                // general handler below turn it into -1.
                throw new APIException { StatusCode = ex.StatusCode, Content = ex.Content };
            }
            catch (Exception ex)
            {
                throw new APIException { StatusCode = -1, Content = ex.Message };
            }
        }

        /// <summary>
        /// Login form of PostAsync: posts the SysUsuario as JSON with no Authorization header and
        /// reads the reply as TokenResponse; error mapping is the same as PostAsync.
        /// </summary>
        public async Task<TokenResponse> PostLoginAsync(string urlBase, string servicePrefix, string controller, SysUsuario request)
        {
            try
            {
                var requestContent = new StringContent(JsonConvert.SerializeObject(request), Encoding.UTF8, "application/json");

                using HttpClient client = new HttpClient();
                client.BaseAddress = new Uri(urlBase);

                string uri = servicePrefix + controller;
                using var response = await client.PostAsync(uri, requestContent);
                var result = await response.Content.ReadAsStringAsync();

                if (!response.IsSuccessStatusCode)
                {
                    throw new APIException { StatusCode = (int)response.StatusCode, Content = response.StatusCode.ToString() };
                }

                return JsonConvert.DeserializeObject<TokenResponse>(result);
            }
            catch (APIException ex)
            {
                throw new APIException { StatusCode = ex.StatusCode, Content = ex.Content };
            }
            catch (Exception ex)
            {
                throw new APIException { StatusCode = -1, Content = ex.Message };
            }
        }

        /// <summary>
        /// Authenticated POST with the same serialization and error mapping as the untokened
        /// PostAsync; a failing status reports only the status name, not the body.
        /// </summary>
        public async Task<T> PostAsync<T>(string urlBase, string servicePrefix, string controller, object model, string tokenType, string accessToken)
        {
            try
            {
                var requestContent = new StringContent(JsonConvert.SerializeObject(model), Encoding.UTF8, "application/json");

                using HttpClient client = new HttpClient();
                client.BaseAddress = new Uri(urlBase);
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue(tokenType, accessToken);

                string uri = servicePrefix + controller;
                using var response = await client.PostAsync(uri, requestContent);
                var result = await response.Content.ReadAsStringAsync();

                if (!response.IsSuccessStatusCode)
                {
                    throw new APIException { StatusCode = (int)response.StatusCode, Content = response.StatusCode.ToString() };
                }

                return JsonConvert.DeserializeObject<T>(result);
            }
            catch (APIException ex)
            {
                throw new APIException { StatusCode = ex.StatusCode, Content = ex.Content };
            }
            catch (Exception ex)
            {
                throw new APIException { StatusCode = -1, Content = ex.Message };
            }
        }

        /// <summary>
        /// Uploads bimage as a multipart form with one part named "file" and file name streamName,
        /// and returns the integer the server writes in a 200 reply.
        /// </summary>
        public async Task<int> UploadImageAsync(string urlBase, string servicePrefix, string controller, byte[] bimage, string streamName)
        {
            try
            {
                using (var client = new HttpClient())
                {
                    client.BaseAddress = new Uri(urlBase);
                    string uri = servicePrefix + controller;

                    using (var content = new MultipartFormDataContent())
                    {
                        var file = new ByteArrayContent(bimage);
                        content.Add(file, "file", streamName);

                        using (var response = await client.PostAsync(uri, content))
                        {
                            if (response.StatusCode == HttpStatusCode.OK)
                            {
                                // The reply must be a bare integer: a body of 42 returns 42, while
                                // a quoted or non-numeric body makes int.Parse throw and the
                                // method returns -99.
                                return int.Parse(await response.Content.ReadAsStringAsync());
                            }
                            // Any non-200 status, other success codes included, returns -1 without
                            // reading the body.
                            return -1;
                        }
                    }
                }
            }
            catch (Exception)
            {
                // -99 covers every exception, such as a null bimage, a connection failure or an
                // unparsable reply, and stays distinct from the -1 for a non-200 status.
                return -99;
            }
        }

        /// <summary>
        /// Stream overload of the upload: same form layout and -1 for non-200, but failures are
        /// thrown as APIException with StatusCode -1 instead of returning -99.
        /// </summary>
        public async Task<int> UploadImageAsync(string urlBase, string servicePrefix, string controller, Stream simage, string streamName)
        {
            try
            {
                using (var client = new HttpClient())
                {
                    client.BaseAddress = new Uri(urlBase);
                    // A 20-second limit on the whole request; going over it throws
                    // TaskCanceledException, which the catch turns into APIException with
                    // StatusCode -1.
                    client.Timeout = TimeSpan.FromSeconds(20);
                    string uri = servicePrefix + controller;

                    using (var content = new MultipartFormDataContent())
                    {
                        // StreamContent takes over simage: disposing content at the end of the
                        // using block also disposes the caller's stream, so it cannot be reused
                        // afterwards.
                        var file = new StreamContent(simage);
                        content.Add(file, "file", streamName);

                        using (var response = await client.PostAsync(uri, content))
                        {
                            if (response.StatusCode == HttpStatusCode.OK)
                            {
                                return int.Parse(await response.Content.ReadAsStringAsync());
                            }
                            return -1;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Unlike the byte[] overload, errors here, an unparsable reply included, surface
                // as APIException rather than a -99 return.
                throw new APIException { StatusCode = -1, Content = ex.Message };

            }
        }

        /// <summary>
        /// Authenticated PUT with the same JSON serialization, status handling and -1 wrapping of
        /// other exceptions as the tokened PostAsync.
        /// </summary>
        public async Task<T> PutAsync<T>(string urlBase, string servicePrefix, string controller, object model, string tokenType, string accessToken)
        {
            try
            {
                var requestContent = new StringContent(JsonConvert.SerializeObject(model), Encoding.UTF8, "application/json");

                using HttpClient client = new HttpClient();
                client.BaseAddress = new Uri(urlBase);
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue(tokenType, accessToken);

                string uri = servicePrefix + controller;
                using var response = await client.PutAsync(uri, requestContent);
                var result = await response.Content.ReadAsStringAsync();

                if (!response.IsSuccessStatusCode)
                {
                    throw new APIException { StatusCode = (int)response.StatusCode, Content = response.StatusCode.ToString() };
                }

                return JsonConvert.DeserializeObject<T>(result);
            }
            catch (APIException ex)
            {
                throw new APIException { StatusCode = ex.StatusCode, Content = ex.Content };
            }
            catch (Exception ex)
            {
                throw new APIException { StatusCode = -1, Content = ex.Message };
            }
        }
    }
}
