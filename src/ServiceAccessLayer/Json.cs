/*
 * Fetches station data from a JSON web service and turns it into data-layer objects. Each request
 * goes through getJsonDataFromWeb, which builds the URL with GetRequestUrl, reads the reply's
 * success flag and result, and returns a status with the result as text. The public getters
 * deserialize that text, fill in defaults and drop entries whose time window does not include now.
 * Failures are caught, so callers get an empty object, an empty list or null depending on the
 * method.
 */
using ApplicationLayer;
using ApplicationLayer.Helper;
using DataLayer;
using DataAccessLayer;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace ServiceAccessLayer
{
    public static class Json
    {
        /// <summary>
        /// A single client is shared by all requests in this class.
        /// </summary>
        private static HttpClient client = new HttpClient();
        private static async Task<Tuple<int, string>> getJsonDataFromWeb(string queryString)
        {
            string url = GetRequestUrl(queryString);
            using (HttpResponseMessage httpResponse = await client.GetAsync(url))
            {
                // Status is 0 when there is no response, 1 when the reply says success is false,
                // and 2 when it succeeds with a result.
                int status = 0;
                dynamic result = null;
                try
                {
                    if (httpResponse != null)
                    {
                        dynamic response = JsonConvert.DeserializeObject(httpResponse.Content.ReadAsStringAsync().Result);
                        bool success = (bool)response["success"].Value;
                        status = 1;
                        if (success)
                        {
                            result = response["result"];
                            status = 2;
                        }
                    }
                }
                catch (Exception e)
                {
                    // A body that cannot be parsed gives a null tuple, so the callers' reads of
                    // Item2 throw into their own catch blocks.
                    return null;
                }
                string json = string.Empty;
                try
                {
                    // When result is still null, status 0 or 1, this throws and json stays the
                    // empty string.
                    json = result.ToString();
                }
                catch (Exception)
                {
                }
                return new Tuple<int, string>(status, json);
            }
        }
        public static string GetRequestUrl(string queryString)
        {
            // Always starts the query with "?", so queryString must not already carry one;
            // ".../init/abc" becomes ".../init/abc?listenerid=<id>&device=<os>&version=<ver>".
            return queryString + $"?listenerid={DataAccess.GetSetting(ApplicationLayer.Enums.SettingType.UserID)}&device={DependencyService.Get<IDeviceInfo>().GetOs()}&version={DependencyService.Get<IDeviceInfo>().GetVersion()}";
        }
        public static async Task<InitData> getInitData(string station)
        {
            var initData = new InitData();
            try
            {
                // If the fetch or parse fails, the empty InitData created above is returned
                // instead.
                initData = JsonConvert.DeserializeObject<InitData>((await getJsonDataFromWeb($"http://app.stationservice.example/init/{station}")).Item2);
            }
            catch (Exception e)
            {

            }
            // All defaulting and filtering share one try, so an exception, for instance from
            // missing defaults, skips the remaining steps and returns the object partly processed.
            try {
                var now = Time.GetUnixTimeNow();
                foreach (var item in initData.footerMenu)
                {
                    var header = item.header;
                    // A missing header is replaced by the shared defaults header object itself; a
                    // present header only gets its empty colour or missing image filled.
                    if (header == null)
                        header = initData.defaults.header;
                    else
                    {
                        if (string.IsNullOrEmpty(header.bgColor))
                            header.bgColor = initData.defaults.header.bgColor;
                        if (header.image == null)
                            header.image = initData.defaults.header.image;
                    }
                    item.header = header;
                }
                // Keeps only items with startTime <= now <= endTime; with now 1000, a window of
                // 900 to 1100 stays and one ending at 999 is removed.
                initData.footerMenu.RemoveAll(item => item.startTime > now || item.endTime < now);
                foreach (var item in initData.sliderMenu)
                {
                    var header = item.header;
                    if (header == null)
                        header = initData.defaults.header;
                    else
                    {
                        if (string.IsNullOrEmpty(header.bgColor))
                            header.bgColor = initData.defaults.header.bgColor;
                        if (header.image == null)
                            header.image = initData.defaults.header.image;
                    }
                    // Slider items also inherit the default foreground colour when theirs is null.
                    if (item.fgColor == null)
                        item.fgColor = initData.defaults.slider.fgColor;
                    item.header = header;
                }
                initData.sliderMenu.RemoveAll(item => item.startTime > now || item.endTime < now);
                if (initData.player.background == null)
                    initData.player.background = initData.defaults.background;
                // Expired streams are collected first and removed afterwards, because removing
                // them inside the foreach would make the enumeration throw.
                var streamsToRemove = new List<Stream>();
                foreach (var item in initData.player.streams)
                {
                    if (item.startTime > now || item.endTime < now)
                        streamsToRemove.Add(item);
                }
                foreach (var item in streamsToRemove)
                {
                    initData.player.streams.Remove(item);
                }
            }
            catch (Exception e)
            {

            }
            return initData;
        }
        public static async Task<List<Commercial>> getCommercials(string station)
        {
            var commercials = new List<Commercial>();
            try
            {
                // A null deserialization result falls back to the empty list.
                commercials = JsonConvert.DeserializeObject<List<Commercial>>((await getJsonDataFromWeb($"http://app.stationservice.example/ads/{station}")).Item2) ?? commercials;
            }
            catch (Exception e)
            {

            }
            return commercials;
        }
        public static async Task<List<PlayListItem>> getPlayList(string streamCode, DateTime date, int hour = -1)
        {
            var playList = new List<PlayListItem>();
            try
            {

                // The optional hour is appended after a space and padded to two digits, so hour 7
                // gives ".../{yyyy-MM-dd} 07"; -1 asks for the whole day.
                var url = $"http://app.stationservice.example/playlist/{streamCode}/{date.ToString("yyyy-MM-dd")}";
                if (hour != -1)
                {
                    if (hour < 10)
                        url += String.Format(" 0{0}", hour);
                    else
                        url += String.Format(" {0}", hour);
                }
                var val = await getJsonDataFromWeb(url);
                // Only an explicit success=false skips parsing; status 0 and 2 both go on to
                // deserialize.
                if (val.Item1 != 1)
                {
                    playList = JsonConvert.DeserializeObject<List<PlayListItem>>(val.Item2);
                }
            }
            catch (Exception e)
            {
                // Errors give null here, unlike the empty list returned when the service reports
                // failure.
                return null;
            }
            // Returns the entries in the reverse of the order the service sent them.
            playList.Reverse();
            return playList;
        }
        public static async Task<List<ShopItem>> getShopItem(string station, string titleID)
        {
            List<ShopItem> items = new List<ShopItem>();
            try
            {
                var data = await getJsonDataFromWeb($"http://app.stationservice.example/shop/{station}/{titleID}");
                // As with the playlist, only an explicit success=false skips parsing.
                if (data.Item1 != 1)
                {
                    items = JsonConvert.DeserializeObject<List<ShopItem>>(data.Item2);
                    foreach (var item in items)
                    {
                        // A missing album price becomes 0, a missing track price copies the album
                        // price, and an empty track link copies the album link, so null prices
                        // become 0 and 0; a null track link is left as is.
                        if (!item.albumPrice.HasValue)
                            item.albumPrice = 0.0m;
                        if (!item.trackPrice.HasValue)
                            item.trackPrice = item.albumPrice;
                        if (item.trackLink == string.Empty)
                            item.trackLink = item.albumLink;
                    }
                }
                return items;
            }
            catch (Exception e)
            {
                return null;
            }
        }
    }
}
