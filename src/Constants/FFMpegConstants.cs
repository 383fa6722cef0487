/*
 * Builds the lists of output resolutions offered for encoding a source. One path works on fixed
 * label and width tables: it maps a width to the labels that fit, and maps a chosen label back to
 * its width. The other path derives DecodingOption sizes from preset 16:9 and 4:3 tables by
 * matching the source aspect ratio exactly. Each table family is a set of parallel arrays that
 * must keep the same length and order. The class also holds text markers as they appear in ffmpeg
 * console output.
 */
using DorveDex.DTO;
using System;
using System.Collections.Generic;

namespace DorveDex.Constants
{
    class ffmpegConstants
    {
        /// <summary>
        /// Parallel to DecodingOptionsWidth: the label at index i describes the width at index i,
        /// so both arrays need the same ten entries in the same order.
        /// </summary>
        public static string[] DecodingOptions = { "1920 x 1080 (1080p)  - bit rate <= 8K", "1440 x 1080 - bit rate <= 7K", "1280 x 720 (720p) - bit rate <= 5K", "1024 x 576 - bit rate <= 3.5K", "960 x 720  - bit rate <= 4K", "854 x 480 (480p) - bit rate <= 2.5K", "720 x 406 - bit rate <= 1.8K", "720 x 540 - bit rate <= 1.8K",
            "640 x 360 (360p) - bit rate <= 1.25K", "640 x 480 - bit rate <= 1.2K"};

        public static int[] DecodingOptionsWidth = { 1920, 1440, 1280, 1024, 960, 854, 720, 720, 640, 640};

        /// <summary>
        /// Text markers as they appear in ffmpeg console output, for example "Duration:
        /// 00:01:02.50, start:" and "time=00:00:10.00 bitrate=".
        /// </summary>
        public const string DURATION = "Duration: ";
        public const string SEPARATOR = ",";
        public const string PROGRESS_TIME = "time=";
        public const string SPACE_SEPARATOR = " ";
        public const string NO_SPACE_LEFT = "No space left on device";
        /// <summary>
        /// Returns every label whose width is at most the given width, in table order. A width of
        /// 1000 gives the six labels from 960 down through both 640 entries. A positive width under
        /// 640 is raised to 640, so both 640 labels still appear. A width of zero or below matches
        /// nothing and gives an empty list.
        /// </summary>
        public static List<string> GetResolutionsByWidth(double width)
        {

            List<string> items = new List<string>();
            if (width < 640 && width > 0)
            {
                width = 640;
            }
            for (int i = 0; i < DecodingOptionsWidth.Length; i++)
            {
                if (DecodingOptionsWidth[i] <= width)
                {
                    items.Add(DecodingOptions[i]);
                }
            }
            return items;
        }

        /// <summary>
        /// Looks up the label by exact, case-sensitive match and returns its width. An unknown or
        /// null label falls back to 640.
        /// </summary>
        public static int getWidthByStringResolution(string resolution)
        {
            for (int i = 0; i < DecodingOptions.Length; i++)
            {
                if (DecodingOptions[i].Equals(resolution))
                {
                    return DecodingOptionsWidth[i];
                }
            }
            return 640;
        }

        /// <summary>
        /// Parallel 16:9 tables, largest first: the width, height and bitrate strings at the same
        /// index form one preset. The 4:3 tables below follow the same rule.
        /// </summary>
        public static int[] Decoding16_9Width = { 1920, 1280, 1024, 960, 896, 768, 640 };
        public static int[] Decoding16_9Height = { 1080, 720, 576, 540, 504, 432, 360 };
        public static string[] Decoding16_9MinBitrates = { "3600k", "2000k", "1800k", "1600k", "1400k", "1200k", "1000k" };
        public static string[] Decoding16_9MaxBitrates = { "5000k", "3200k", "3000k", "2200k", "2000k", "1800k", "1250k" };

        public static int[] Decoding4_3Width = { 1280, 1024, 960, 800, 720, 640 };
        public static int[] Decoding4_3Height = { 960, 768, 720, 600, 540, 480 };
        public static string[] Decoding4_3MinBitrates = { "2200k", "2000k", "1800k", "1400k", "1200k", "1000k" };
        public static string[] Decoding4_3MaxBitrates = { "3400k", "3200k", "2500k", "2200k", "1800k", "1200k" };

        /// <summary>
        /// The aspect test uses exact double equality. It holds for sizes in a true 16:9 or 4:3
        /// ratio, such as 1920x1080 or 720x960. Near ratios such as 1366x768 fall through to the
        /// last branch.
        /// </summary>
        public static List<DecodingOption> GetDecodingOptionsByWH(double width, double height, bool EnableDoNotEncode)
        {
            List<DecodingOption> decodingOptions = new List<DecodingOption>();
            // Example: 1920x1080 has area 2073600, which is not above the 1920x1080 preset, so the
            // source size is offered first. The six presets narrower than 1920 follow, giving
            // seven options in all. A 3840x2160 source skips its own size and gets all seven
            // presets.
            if (width > height && width / height == 16.0 / 9)
            {
                if(width * height <= Decoding16_9Width[0] * Decoding16_9Height[0])
                {
                    decodingOptions.Add(new DecodingOption(width, height));
                }

                for (int i = 0; i < Decoding16_9Width.Length; i++)
                {
                    if (Decoding16_9Width[i] < width)
                        decodingOptions.Add(new DecodingOption(Decoding16_9Width[i], Decoding16_9Height[i]));
                }
            }
            else if (height > width && height / width == 16.0 / 9)
            {
                if (width * height <= Decoding16_9Width[0] * Decoding16_9Height[0])
                {
                    decodingOptions.Add(new DecodingOption(width, height));
                }

                // Portrait case: preset widths are compared against the long side, and each preset
                // is added with width and height swapped. So 1080x1920 yields its own size, then
                // 720x1280 and the smaller presets.
                for (int i = 0; i < Decoding16_9Width.Length; i++)
                {
                    if (Decoding16_9Width[i] < height)
                        decodingOptions.Add(new DecodingOption(Decoding16_9Height[i], Decoding16_9Width[i]));
                }
            }
            else if (width > height && width / height == 4.0 / 3)
            {
                // 1280x960 exactly equals the largest 4:3 area, so it is offered as is, followed
                // by the five presets from 1024x768 down.
                if (width * height <= Decoding4_3Width[0] * Decoding4_3Height[0])
                {
                    decodingOptions.Add(new DecodingOption(width, height));
                }

                for (int i = 0; i < Decoding4_3Width.Length; i++)
                {
                    if (Decoding4_3Width[i] < width)
                        decodingOptions.Add(new DecodingOption(Decoding4_3Width[i], Decoding4_3Height[i]));
                }
            }
            else if (height > width && height / width == 4.0 / 3)
            {
                if (width * height <= Decoding4_3Width[0] * Decoding4_3Height[0])
                {
                    decodingOptions.Add(new DecodingOption(width, height));
                }

                for (int i = 0; i < Decoding4_3Width.Length; i++)
                {
                    if (Decoding4_3Width[i] < height)
                        decodingOptions.Add(new DecodingOption(Decoding4_3Height[i], Decoding4_3Width[i]));
                }
            }
            else
            {
                // Any other ratio gets the source size, then three quarters of it, then half of
                // it. For example, 1000x500 gives 1000x500, 750x375 and 500x250; fractional sizes
                // are not rounded here.
                decodingOptions.Add(new DecodingOption(width, height));
                decodingOptions.Add(new DecodingOption(0.75 * width, 0.75 * height));
                decodingOptions.Add(new DecodingOption(0.5 * width, 0.5 * height));
            }
            // The entry built with no arguments always comes last, after every sized option.
            if (EnableDoNotEncode)
            {
                decodingOptions.Add(new DecodingOption());
            }
            return decodingOptions;
        }
    }
}
