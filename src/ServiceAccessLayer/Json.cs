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
        private static HttpClient client = new HttpClient();
        private static async Task<Tuple<int, string>> getJsonDataFromWeb(string queryString)
        {
            string u = GetRequestUrl(queryString);
            using (HttpResponseMessage r = await client.GetAsync(u))
            {
                int d = 0;
                dynamic o = null;
                try
                {
                    if (r != null)
                    {
                        dynamic response = JsonConvert.DeserializeObject(r.Content.ReadAsStringAsync().Result);
                        bool success = (bool)response["success"].Value;
                        d = 1;
                        if (success)
                        {
                            o = response["result"];
                            d = 2;
                        }
                    }
                }
                catch (Exception e)
                {
                    return null;
                }
                string s = string.Empty;
                try
                {
                    s = o.ToString();
                }
                catch (Exception)
                {
                }
                return new Tuple<int, string>(d, s);
            }
        }
        public static string GetRequestUrl(string queryString)
        {
            return queryString + $"?listenerid={DataAccess.GetSetting(ApplicationLayer.Enums.SettingType.UserID)}&device={DependencyService.Get<IDeviceInfo>().GetOs()}&version={DependencyService.Get<IDeviceInfo>().GetVersion()}";
        }
        public static async Task<InitData> getInitData(string station)
        {
            var u = new InitData();
            try
            {
                u = JsonConvert.DeserializeObject<InitData>((await getJsonDataFromWeb($"http://app.stationservice.example/init/{station}")).Item2);
            }
            catch (Exception e)
            {

            }
            try {
                var t = Time.GetUnixTimeNow();
                foreach (var item in u.footerMenu)
                {
                    var h = item.header;
                    if (h == null)
                        h = u.defaults.header;
                    else
                    {
                        if (string.IsNullOrEmpty(h.bgColor))
                            h.bgColor = u.defaults.header.bgColor;
                        if (h.image == null)
                            h.image = u.defaults.header.image;
                    }
                    item.header = h;
                }
                u.footerMenu.RemoveAll(item => item.startTime > t || item.endTime < t);
                foreach (var item in u.sliderMenu)
                {
                    var h = item.header;
                    if (h == null)
                        h = u.defaults.header;
                    else
                    {
                        if (string.IsNullOrEmpty(h.bgColor))
                            h.bgColor = u.defaults.header.bgColor;
                        if (h.image == null)
                            h.image = u.defaults.header.image;
                    }
                    if (item.fgColor == null)
                        item.fgColor = u.defaults.slider.fgColor;
                    item.header = h;
                }
                u.sliderMenu.RemoveAll(item => item.startTime > t || item.endTime < t);
                if (u.player.background == null)
                    u.player.background = u.defaults.background;
                var StreamsToRemove = new List<Stream>();
                foreach (var item in u.player.streams)
                {
                    if (item.startTime > t || item.endTime < t)
                        StreamsToRemove.Add(item);
                }
                foreach (var item in StreamsToRemove)
                {
                    u.player.streams.Remove(item);
                }
            }
            catch (Exception e)
            {

            }
            return u;
        }
        public static async Task<List<Commercial>> getCommercials(string station)
        {
            var t = new List<Commercial>();
            try
            {
                t = JsonConvert.DeserializeObject<List<Commercial>>((await getJsonDataFromWeb($"http://app.stationservice.example/ads/{station}")).Item2) ?? t;
            }
            catch (Exception e)
            {

            }
            return t;
        }
        public static async Task<List<PlayListItem>> getPlayList(string streamCode, DateTime date, int hour = -1)
        {
            var pl = new List<PlayListItem>();
            try
            {

                var url = $"http://app.stationservice.example/playlist/{streamCode}/{date.ToString("yyyy-MM-dd")}";
                if (hour != -1)
                {
                    if (hour < 10)
                        url += String.Format(" 0{0}", hour);
                    else
                        url += String.Format(" {0}", hour);
                }
                var val = await getJsonDataFromWeb(url);
                if (val.Item1 != 1)
                {
                    pl = JsonConvert.DeserializeObject<List<PlayListItem>>(val.Item2);
                }
            }
            catch (Exception e)
            {
                return null;
            }
            pl.Reverse();
            return pl;
        }
        public static async Task<List<ShopItem>> getShopItem(string station, string titleID)
        {
            List<ShopItem> item = new List<ShopItem>();
            try
            {
                var t = await getJsonDataFromWeb($"http://app.stationservice.example/shop/{station}/{titleID}");
                if (t.Item1 != 1)
                {
                    item = JsonConvert.DeserializeObject<List<ShopItem>>(t.Item2);
                    foreach (var i in item)
                    {
                        if (!i.albumPrice.HasValue)
                            i.albumPrice = 0.0m;
                        if (!i.trackPrice.HasValue)
                            i.trackPrice = i.albumPrice;
                        if (i.trackLink == string.Empty)
                            i.trackLink = i.albumLink;
                    }
                }
                return item;
            }
            catch (Exception e)
            {
                return null;
            }
        }
    }
}
