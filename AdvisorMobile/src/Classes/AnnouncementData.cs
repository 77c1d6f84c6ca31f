using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace AdvisorMobile.Classes
{
    /// <summary>
    /// One announcement as the portal sends it. Type is "client" or "system" and is set by
    /// AppPage, which also adds the handler that takes a deleted announcement out of the list.
    /// </summary>
    public class AnnouncementData
    {
        public int Id { get; set; }
        public string Type { get; set; }
        public bool CanDelete { get; set; }
        public string Title { get; set; }
        public string PostedDate { get; set; }
        public string Message { get; set; }

        [JsonIgnore]
        public Action<AnnouncementData> RemoveFromListView;

        public static Task DeleteClientAnnouncement(AnnouncementData announcement)
        {
            return Delete("/api/Announcements/DeleteClientAnnouncement/" + announcement.Id);
        }

        public static Task DeleteSystemAnnouncement(AnnouncementData announcement)
        {
            return Delete("/api/Announcements/DeleteSystemAnnouncement/" + announcement.Id);
        }

        /// <summary>
        /// Posts the delete with the session cookies and the token; a failure leaves the
        /// announcement on the portal, to be sent again at the next sign-in.
        /// </summary>
        static async Task Delete(string path)
        {
            try
            {
                var handler = new HttpClientHandler { UseCookies = true, UseDefaultCredentials = true, CookieContainer = new CookieContainer() };
                foreach (var cookie in App.cookies)
                {
                    handler.CookieContainer.Add(new Uri(App.Settings.MobileUri(path)), new Cookie(cookie.Key.Trim(), cookie.Value));
                }

                using (var client = new HttpClient(handler))
                {
                    client.DefaultRequestHeaders.Add("Authorization", App.AuthorizationToken);
                    using (await client.PostAsync(App.Settings.MobileUri(path), null))
                    {
                    }
                }
            }
            catch (Exception)
            {
            }
        }
    }

    /// <summary>
    /// The rows that AnnouncementInfoPage shows for one announcement.
    /// </summary>
    public class AnnouncementInfoList : List<DocumentInfo>
    {
        public AnnouncementInfoList (AnnouncementData announcementData)
        {
            AnnouncementData = announcementData;
            Add (new DocumentInfo { Title = "Title", Value = announcementData.Title });
            Add (new DocumentInfo { Title = "Posted", Value = announcementData.PostedDate });
            Add (new DocumentInfo { Title = "Message", Value = announcementData.Message });
        }

        public AnnouncementData AnnouncementData { get; set; }
    }
}
