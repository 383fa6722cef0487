/*
 * Holds the fixed texts, hints and choice lists for the compose and upload screens. Everything is
 * read from static members, with no state and no required call order.
 */
namespace DorveDex.Constants
{
    class ComposeDataConstants
    {
        /// <summary>
        /// Uses the Windows file-dialog filter syntax: the label goes before the pipe, then the
        /// wildcard patterns separated by semicolons. Keep the patterns in step with the file types
        /// listed in MessageText.
        /// </summary>
        public const string FileSelectionFilter = "Media Files|*.mov;*.mp4;*.jpg;*.gif;*.png;*.mp3;*.m4v;*.pdf";
        public const string MediaLibraryText = "Media Library";
        public const string SelectFilesText = "Select files";
        public const string UploadFilesText = "Upload Files";
        public const string SelectFormatToEncodeText = "Select Format to encode";
        public const string MessageText = "Drag and drop or select all of the files you would like to upload. MAX Upload size: 500MB. Supported File Types: .mov, .mp4,.jpg, .gif, .png., .mp3, .m4v, .pdf";
        public const string UploadMediaFilesText = "Upload media files";
        public const string AddButtonText = "Add";
        public const string DrinkHint = "Drink";
        public const string AddTagsText = "Add Tags";
        public const string ClientHint = "Client";
        public const string BrandHint = "Brand";
        public const string DirectorHint = "Director";
        /// <summary>
        /// Declared static rather than const because C# cannot make array constants, so any caller
        /// can replace this array or change its six elements at runtime.
        /// </summary>
        public static string[] MediaLibraryChoices = new string[] { "Audio", "Comedy", "Commercials", "Documents", "Images", "VFX" };
        
        public const string AssignCreditsText = "Assign Credits";
        public const string SelectCategoryText = "Select Category";

        public const string ProjectsTabTitle = "Projects";
    }
}
