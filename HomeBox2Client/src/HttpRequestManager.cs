using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace HomeBox2Client
{
    /// <summary>
    /// Sends the Web API's requests as the signed-in Windows user. A request with no answer or a
    /// non-success status gives null, or false for the calls that return only success.
    /// </summary>
    public class HttpRequestManager
    {
        private readonly HttpClient client;

        public HttpRequestManager(Uri webApiRoot)
        {
            this.client = new HttpClient(new HttpClientHandler { UseDefaultCredentials = true })
            {
                BaseAddress = webApiRoot,
            };
        }

        public TimeSpan Timeout
        {
            get { return this.client.Timeout; }
            set { this.client.Timeout = value; }
        }

        /// <summary>
        /// Pairs as an application/x-www-form-urlencoded string; repeated keys are all kept, in
        /// order.
        /// </summary>
        public static string FormUrlEncode(IEnumerable<KeyValuePair<string, string>> nameValueCollection)
        {
            return string.Join("&", nameValueCollection.Select(p =>
                Uri.EscapeDataString(p.Key) + "=" + Uri.EscapeDataString(p.Value ?? "")));
        }

        private static HttpContent formContent(IEnumerable<KeyValuePair<string, string>> nameValueCollection)
        {
            return new StringContent(FormUrlEncode(nameValueCollection), Encoding.UTF8, "application/x-www-form-urlencoded");
        }

        /// <summary>
        /// The response of a successful request, or null when there is none.
        /// </summary>
        private async Task<HttpResponseMessage> sendAsync(HttpMethod method, Uri uri, IEnumerable<KeyValuePair<string, string>> nameValueCollection)
        {
            var request = new HttpRequestMessage(method, uri);
            if (nameValueCollection != null)
            {
                request.Content = formContent(nameValueCollection);
            }
            try
            {
                var response = await this.client.SendAsync(request);
                if (response.IsSuccessStatusCode)
                {
                    return response;
                }
                response.Dispose();
            }
            catch (HttpRequestException)
            {
            }
            catch (TaskCanceledException)
            {
                // The timeout ran out.
            }
            return null;
        }

        private async Task<JToken> readJsonAsync(HttpMethod method, Uri uri, IEnumerable<KeyValuePair<string, string>> nameValueCollection)
        {
            using (var response = await this.sendAsync(method, uri, nameValueCollection))
            {
                if (response == null)
                {
                    return null;
                }
                var text = await response.Content.ReadAsStringAsync();
                // A success with no body still counts as an answer.
                return string.IsNullOrWhiteSpace(text) ? new JObject() : JTokenHelper.ParseNoDateParse(text);
            }
        }

        public Task<JToken> GetJsonAsync(Uri uri)
        {
            return this.readJsonAsync(HttpMethod.Get, uri, null);
        }

        public async Task<byte[]> GetByteArrayAsync(Uri uri)
        {
            using (var response = await this.sendAsync(HttpMethod.Get, uri, null))
            {
                return response == null ? null : await response.Content.ReadAsByteArrayAsync();
            }
        }

        /// <summary>
        /// The image in the answer, or null when there is no answer or it is not an image.
        /// </summary>
        public async Task<ImageSource> GetImageAsync(Uri uri)
        {
            var bytes = await this.GetByteArrayAsync(uri);
            if (bytes == null || bytes.Length == 0)
            {
                return null;
            }
            try
            {
                var image = new BitmapImage();
                image.BeginInit();
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.StreamSource = new MemoryStream(bytes);
                image.EndInit();
                image.Freeze();
                return image;
            }
            catch (NotSupportedException)
            {
                return null;
            }
        }

        public Task<JToken> PostAsync(Uri uri, IEnumerable<KeyValuePair<string, string>> nameValueCollection)
        {
            return this.readJsonAsync(HttpMethod.Post, uri, nameValueCollection);
        }

        public async Task<bool> PutAsync(Uri uri, IEnumerable<KeyValuePair<string, string>> nameValueCollection)
        {
            using (var response = await this.sendAsync(HttpMethod.Put, uri, nameValueCollection))
            {
                return response != null;
            }
        }

        /// <summary>
        /// A null collection sends no body.
        /// </summary>
        public async Task<bool> DeleteAsync(Uri uri, IEnumerable<KeyValuePair<string, string>> nameValueCollection)
        {
            using (var response = await this.sendAsync(HttpMethod.Delete, uri, nameValueCollection))
            {
                return response != null;
            }
        }
    }
}
