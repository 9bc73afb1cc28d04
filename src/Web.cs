/*
 * Wraps calls to a backend whose base address comes from Settings.Url, returning each response
 * body as raw text for callers to parse. The GET helpers build their request URL by concatenating
 * a path and query onto that base and send it through GetString. The cart and promo helpers add
 * the token held in Settings.Cart. MakePostRequest sends form-encoded data instead.
 */
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Xamarin.Forms;

namespace TelveTia
{
    public static class Web
    {
        public static async Task<string> GetString(string url)
        {
            // A new HttpClient is created for each call and disposed after the body is read.
            // GetStringAsync throws when the status is not a success.
            using (var client = new HttpClient())
                return await client.GetStringAsync(url);
        }
        public static async Task<string> MakePostRequest(string url, string data)
        {
            var request = (HttpWebRequest) WebRequest.Create(url);

            request.ContentType = "application/x-www-form-urlencoded";
            request.Method = "POST";

            // The whole body must be written before GetResponseAsync is called, because that call
            // completes the request.
            using (var streamWriter = new System.IO.StreamWriter(await request.GetRequestStreamAsync()))
            {
                streamWriter.Write(data);
                streamWriter.Flush();
                streamWriter.Dispose();
            }

            var httpResponse = await request.GetResponseAsync();
            using (var streamReader = new System.IO.StreamReader(httpResponse.GetResponseStream()))
            {
                return streamReader.ReadToEnd();
            }
        }

        public static async Task<string> GetUserDetail(int id)
        {
            return await GetString(Settings.Url + "Account/GetUserDetail?id=" + id);
        }

        public static async Task<string> GetProducts()
        {
            return await GetString(Settings.Url + "Store/GetProducts");
        }

        public static async Task<string> GetProductCategories()
        {
            return await GetString(Settings.Url + "Admin/LoadProductCategories");
        }

        public static async Task<string> GetCartProducts()
        {
            // The cart token from Settings identifies which server-side cart is read or changed.
            return await GetString(Settings.Url + "Store/GetCartProducts?cartToken=" + Settings.Cart);
        }

        public static async Task<string> GetCartPromo()
        {
            return await GetString(Settings.Url + "Store/GetCartPromo?cartToken=" + Settings.Cart);
        }

        public static async Task<string> ApplyPromo(string promo)
        {
            // The promo code goes before the cart token in the query string.
            return await GetString(Settings.Url + "Store/ApplyPromo?promo=" + promo + "&cartToken=" + Settings.Cart);
        }

        public static async Task<string> RemovePromo()
        {
            return await GetString(Settings.Url + "Store/RemovePromo?cartToken=" + Settings.Cart);
        }
    }
}
