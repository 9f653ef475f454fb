namespace Cards.Common.Models
{
    /// <summary>
    /// Crop of the card's photo in image pixels; a card that never got one reads as empty.
    /// </summary>
    public struct Rect
    {
        public uint X { get; set; }
        public uint Y { get; set; }
        public uint Width { get; set; }
        public uint Height { get; set; }

        public bool IsEmpty()
        {
            return Width == 0 || Height == 0;
        }
    }
}
