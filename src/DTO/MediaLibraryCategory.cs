/*
 * Models a media library category read from a JSON array whose element objects carry id, name and
 * status text. getMediaLibraryFromArray walks the array and builds one category per element
 * through JsonHelper. ToString returns the name.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using DorveDex.Helpers;

namespace DorveDex.DTO
{
    class MediaLibraryCategory
    {
        private const String JSON_KEY_ID = "id";
        private const String JSON_KEY_NAME = "name";
        private const String JSON_KEY_FILE_TYPE = "file_type";
        private const String JSON_KEY_STATUS = "status";
        public String Id { get; set; }
        public String Name { get; set; }
        public String FileType { get; set; }
        public String Status { get; set; }

        /// <summary>
        /// Name starts as a single space rather than empty, while the other fields start empty.
        /// </summary>
        public MediaLibraryCategory()
        {
            Id = "";
            Name = " ";
            FileType = "";
            Status = "";
        }

        /// <summary>
        /// Missing keys leave properties null, since GetStringValue defaults to null here. FileType
        /// is not set by this constructor.
        /// </summary>
        public MediaLibraryCategory(JObject inputObject)
        {
            Id = JsonHelper.GetStringValue(inputObject, JSON_KEY_ID);
            Name = JsonHelper.GetStringValue(inputObject, JSON_KEY_NAME);
            Status = JsonHelper.GetStringValue(inputObject, JSON_KEY_STATUS);
        }

        /// <summary>
        /// A null array throws on Count; the exception is caught, giving an empty list. An element
        /// that is not an object becomes null, and the constructor then yields a category with all
        /// fields null, which is still added.
        /// </summary>
        public static List<MediaLibraryCategory> getMediaLibraryFromArray(JArray jsonArray)
        {
            List<MediaLibraryCategory> items = new List<MediaLibraryCategory>();
            try
            {
                for (int i = 0; i < jsonArray.Count; i++)
                {
                    items.Add(new MediaLibraryCategory(JsonHelper.GetJsonObjectFromArray(jsonArray, i)));
                }
            }
            catch (Exception)
            {

            }
            return items;
        }

        public override String ToString()
        {
            return Name;
        }
    }
}
