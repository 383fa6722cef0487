/*
 * Reads media attribute definitions from JSON and stores every field as the string JsonHelper
 * returns. The list builder converts every array element with no status check, so inactive
 * definitions are kept. AttributeValue is not read from JSON.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using DorveDex.Helpers;

namespace DorveDex.DTO
{
    public class MediaAttributeType
    {
        private const string JSON_KEY_ID = "id";
        private const string JSON_KEY_MEDIA_TYPE = "media_type_id";
        private const string JSON_KEY_NAME = "attribute_name";
        private const string JSON_KEY_ATTRIBUTE_TYPE = "attribute_type";
        private const string JSON_KEY_SORT_ORDER = "sort_order";
        private const string JSON_KEY_STATUS = "status";

        public string Id { get; set; }
        public string MediaTypeId { get; set; }
        public string AttributeName { get; set; }
        public string AttributeType { get; set; }
        public string SortOrder { get; set; }
        public string Status { get; set; }
        /// <summary>
        /// Neither constructor sets this, so it stays null until assigned.
        /// </summary>
        public string AttributeValue { get; set; }

        public MediaAttributeType() { }


        public MediaAttributeType(JObject inputObject)
        {
            Id = JsonHelper.GetStringValue(inputObject, JSON_KEY_ID);
            MediaTypeId = JsonHelper.GetStringValue(inputObject, JSON_KEY_MEDIA_TYPE);
            AttributeName = JsonHelper.GetStringValue(inputObject, JSON_KEY_NAME);
            AttributeType = JsonHelper.GetStringValue(inputObject, JSON_KEY_ATTRIBUTE_TYPE);
            SortOrder = JsonHelper.GetStringValue(inputObject, JSON_KEY_SORT_ORDER);
            // Status is stored but never checked in this class.
            Status = JsonHelper.GetStringValue(inputObject, JSON_KEY_STATUS);
        }

        public static List<MediaAttributeType> getMediaAttributeTypeFromArray(JArray jsonArray)
        {
            List<MediaAttributeType> mediaAttributeTypes = new List<MediaAttributeType>();

            try
            {
                // An exception, including one from a null jsonArray, stops the loop, and the catch
                // returns the attributes built so far in array order.
                for (int i = 0; i < jsonArray.Count; i++)
                {
                    mediaAttributeTypes.Add(new MediaAttributeType(JsonHelper.GetJsonObjectFromArray(jsonArray, i)));

                }

            }
            catch (System.Exception) { }

            return mediaAttributeTypes;

        }
    }
}
