/*
 * Pairs a target size with its display text: "WxH" of the truncated dimensions, or "Do not encode"
 * with both dimensions set to -1 by default.
 */
namespace DorveDex.DTO
{
    class DecodingOption
    {
        public double Width { get; set; }
        public double Height { get; set; }

        public string Message { get; set; }

        public string GetMessage()
        {
            // Casts truncate, so 1280.9 by 720 gives "1280x720".
            return ((int)Width) + "x" + ((int)Height);
        }

        public DecodingOption()
        {
            Width = -1;
            Height = -1;
            Message = "Do not encode";
        }

        public DecodingOption(double w, double h)
        {
            Width = w;
            Height = h;
            // Message is computed once here, so later Width or Height changes leave ToString
            // unchanged.
            Message = GetMessage();
        }
        public override string ToString()
        {
            return Message;
        }


    }
}
