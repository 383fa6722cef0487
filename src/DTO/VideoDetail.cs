/*
 * Holds probe results and encoding choices for one video. The constructor parses a JSON document
 * with "streams" and "format" sections and takes size and duration from video streams. The format
 * duration overrides the stream duration, and isVideo reports whether the file counts as a video.
 * getBitrates turns DesiredWidth and DesiredHeight into an ffmpeg bitrate option string. It looks
 * up exact 16:9 and 4:3 sizes in ffmpegConstants and otherwise uses size thresholds.
 */
using System;
using System.Globalization;
using Newtonsoft.Json.Linq;
using DorveDex.Constants;
using DorveDex.Helpers;

namespace DorveDex.DTO
{
    public class VideoDetail
    {
        const string JSON_CODEC_TYPE = "codec_type";
        const string JSON_STREAMS = "streams";
        const string JSON_FORMAT = "format";
        const string JSON_CONTENT_TYPE_VIDEO = "video";
        const string JSON_CONTENT_TYPE_AUDIO = "audio";
        const string JSON_WIDTH = "width";
        const string JSON_HEIGHT = "height";
        const string JSON_DURATION = "duration";


        public double VideoDuration { get; set; }

        public double VideoWidth { get; set; }

        public double VideoHeight { get; set; }

        public double DesiredWidth { get; set; }

        public double DesiredHeight { get; set; }

        public bool DoNotEncode { get; set; }

        public bool PreserveOriginal { get; set; }

        public string EncodedVideoPath { get; set; }



        public string getBitrates()
        {
            string bitRateMin = "1500k";
            string bitRateMax = "2000k";
            //Check for 16:9
            if ((DesiredWidth / DesiredHeight) == 1.7777777777777777)
            {
                for (int i = 0; i < ffmpegConstants.Decoding16_9Width.Length; i++)
                {
                    // Rows are matched by pixel count. A 16:9 size missing from the table keeps
                    // the 1500k/2000k defaults instead of reaching the thresholds.
                    if ((DesiredWidth * DesiredHeight) == (ffmpegConstants.Decoding16_9Width[i] * ffmpegConstants.Decoding16_9Height[i]))
                    {
                        bitRateMin = ffmpegConstants.Decoding16_9MinBitrates[i];
                        bitRateMax = ffmpegConstants.Decoding16_9MaxBitrates[i];
                        break;
                    }
                }
            }
            //Check for 4:3
            else if ((DesiredWidth / DesiredHeight) == 1.3333333333333333)
            {
                for (int i = 0; i < ffmpegConstants.Decoding4_3Width.Length; i++)
                {
                    if ((DesiredWidth * DesiredHeight) == (ffmpegConstants.Decoding4_3Width[i] * ffmpegConstants.Decoding4_3Height[i]))
                    {
                        bitRateMin = ffmpegConstants.Decoding4_3MinBitrates[i];
                        bitRateMax = ffmpegConstants.Decoding4_3MaxBitrates[i];
                        break;
                    }
                }
            }
            else if (DesiredWidth >= 1920 || DesiredHeight >= 1920)
            {
                bitRateMin = "3500k"; bitRateMax = "5000k";
            }
            else if (DesiredWidth >= 1200 || DesiredHeight >= 1200)
            {
                bitRateMin = "2200k"; bitRateMax = "3500k";
            }
            else if (DesiredWidth >= 960 || DesiredHeight >= 960)
            {
                bitRateMin = "1800k"; bitRateMax = "2500k";
            }

            // For 1366x768 this gives "-b:v 2200k -minrate 2200k -maxrate 3500k -bufsize 2200k".
            return "-b:v " + bitRateMin + " -minrate " + bitRateMin + " -maxrate " + bitRateMax + " -bufsize " + bitRateMin;
        }
        public VideoDetail(String jsonInput, out bool isVideo)
        {
            isVideo = false;
            // DoNotEncode starts false; nothing here sets DesiredWidth, DesiredHeight or the other
            // encoding choices.
            DoNotEncode = false;

            JObject rootObject = JsonHelper.CreateJObjectFromString(jsonInput);

            if (rootObject != null && JsonHelper.ContainsKey(rootObject, JSON_STREAMS))
            {
                JArray jAr = JsonHelper.GetJsonArray(rootObject, JSON_STREAMS);
                bool isVideoInContainer = false;
                if (jAr != null)
                {

                    for (int i = 0; i < jAr.Count; i++)
                    {
                        JObject temp = JsonHelper.GetJsonObjectFromArray(jAr, i);
                        // A missing codec_type defaults to " ", which never equals "video", so
                        // such streams are skipped.
                        string codecType = JsonHelper.GetStringValue(temp, JSON_CODEC_TYPE, " ");
                        if (codecType.Equals(JSON_CONTENT_TYPE_VIDEO))
                        {
                            // Each video stream overwrites these values, so the last one in the
                            // array wins.
                            isVideoInContainer = true;
                            double tempDouble = 0;
                            // Invariant culture parses "12.5" regardless of the system locale, and
                            // a failed parse leaves 0.
                            Double.TryParse(JsonHelper.GetStringValue(temp, JSON_DURATION, "0"), NumberStyles.Float, CultureInfo.InvariantCulture, out tempDouble);
                            VideoDuration = tempDouble;
                            VideoWidth = JsonHelper.GetIntValue(temp, JSON_WIDTH);
                            VideoHeight = JsonHelper.GetIntValue(temp, JSON_HEIGHT);

                        }

                    }

                }


                //Lets try get the duration from the format object if thats possible
                JObject format = JsonHelper.GetJsonObject(rootObject, JSON_FORMAT);
                // When the key exists, the format duration replaces any stream duration, and a
                // value that fails to parse sets 0.
                if (format != null && JsonHelper.ContainsKey(format, JSON_DURATION))
                {
                    double tempDouble = 0;
                    Double.TryParse(JsonHelper.GetStringValue(format, JSON_DURATION, "60"), NumberStyles.Float, CultureInfo.InvariantCulture, out tempDouble);
                    VideoDuration = tempDouble;
                }


                // This needs both a video stream and a duration above 0.5, so a duration of 0.04
                // gives false even with a video stream.
                isVideo = isVideoInContainer && VideoDuration > 0.5;
            }
            else
            {
                isVideo = false;
            }
        }
    }
}
